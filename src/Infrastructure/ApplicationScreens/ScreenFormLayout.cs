/*
 * Describes a form layout as rows of fields. Each field has a name, description, length, minimum
 * and maximum values, input and field types, and a writeable flag.
 */
using System.Collections.Generic;

namespace MzServiceTicker.Infrastructure.ApplicationScreens
{
    public class ScreenFormLayout
    {
        /// <summary>
        /// Rows has no initializer, so it is null in the layout every Screen creates until
        /// something assigns a list.
        /// </summary>
        public List<ScreenFormLayoutRow> Rows { get; set; }
    }

    public class ScreenFormLayoutField
    {
        public string FieldName { get; set; }
        public string Description { get; set; }
        public int Length { get; set; }
        public int MaxValue { get; set; }
        public int MinValue { get; set; }
        public string InputType { get; set; }
        public string FieldType { get; set; }
        public bool Writeable { get; set; }
    }

    public class ScreenFormLayoutRow
    {
        public List<ScreenFormLayoutField> Fields { get; set; }
    }
}
