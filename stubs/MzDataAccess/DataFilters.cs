// Stand-in for the maker's MzDataAccess library, which cannot be had: the WHERE and ORDER BY
// descriptions that the managers turn into SQL.
using System.Collections.Generic;

namespace MzDataAccess
{
    public class DataWhereFilter
    {
        public enum DataWhereFilterItemType
        {
            And
        }

        public enum DataWhereFilterOperator
        {
            Equals,
            GreaterEqualThan,
            LessEqualThan
        }

        public class DataWhereFilterItem
        {
            public DataWhereFilterItemType ItemType { get; set; }
            public string Field { get; set; }
            public DataWhereFilterOperator Operator { get; set; }
            public object Value { get; set; }
        }

        public List<DataWhereFilterItem> FilterItens { get; private set; }

        public DataWhereFilter()
        {
            FilterItens = new List<DataWhereFilterItem>();
        }

        public void AddFilterItem(DataWhereFilterItemType itemType, string field, DataWhereFilterOperator filterOperator, object value)
        {
            FilterItens.Add(new DataWhereFilterItem { ItemType = itemType, Field = field, Operator = filterOperator, Value = value });
        }
    }

    public class DataOrderByFilter
    {
        public enum DataOrderByFilterDirection
        {
            Ascending,
            Descending
        }

        public class DataOrderByFilterItem
        {
            public string Field { get; set; }
            public DataOrderByFilterDirection Direction { get; set; }
        }

        public List<DataOrderByFilterItem> FilterItens { get; private set; }

        public DataOrderByFilter()
        {
            FilterItens = new List<DataOrderByFilterItem>();
        }

        public void AddFilterItem(string field, DataOrderByFilterDirection direction)
        {
            FilterItens.Add(new DataOrderByFilterItem { Field = field, Direction = direction });
        }
    }
}
