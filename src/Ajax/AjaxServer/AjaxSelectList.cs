/*
 * Serves SelectList requests by loading either the contracts or the tickets of the session's
 * enterprise and returning one item per option. Any other msgType yields a NOK reply. Options are
 * first gathered as SelectListDataItem values and are copied into the reply only on success.
 */
namespace MzServiceTicker.Ajax.AjaxServer
{
    using System.Collections.Generic;
    using MzServiceTicker.Ajax.SelectListData;
    using MzServiceTickerBusiness;
    using System.Web.Mvc;

    public static class AjaxSelectList
    {
        public static AjaxMessage GetResponse(AjaxMessage ajaxMessage)
        {
            // Stays empty for an unknown type; otherwise its order follows the order the manager
            // returns.
            List<SelectListDataItem> answer = new List<SelectListDataItem>();
            string errors = string.Empty;

            bool isSucces = true;
            AjaxMessage ajaxAnswer = new AjaxMessage();

            // Buscando os dado para popular os selectLists
            MzDataAccess.DataWhereFilter dataWhereFilter = new MzDataAccess.DataWhereFilter();
             // Every query here is limited to rows whose EnterpriseId equals the session's
             // enterprise id. The filter is built before the switch, so the session is read even
             // for an unknown msgType.
             dataWhereFilter.AddFilterItem(MzDataAccess.DataWhereFilter.DataWhereFilterItemType.And, "EnterpriseId", MzDataAccess.DataWhereFilter.DataWhereFilterOperator.Equals, MzServiceTicker.Infrastructure.Session.SessionControl.GetEnterpriseId());

            switch (ajaxMessage.msgType)
            {
                case "Contract":
                    {
                        ContractManager contractManager = new ContractManager();
                        var contracts = contractManager.List(dataWhereFilter);
                        foreach (var contract in contracts)
                        {
                            SelectListDataItem item = new SelectListDataItem();
                            item.Value = contract.Id.ToString();
                            item.Text = contract.Code;
                            answer.Add(item);
                        }

                        break;
                    }
                case "Ticket":
                    {
                        TicketManager ticketManager = new TicketManager();
                        var tickets = ticketManager.List(dataWhereFilter);
                        foreach (var ticket in tickets)
                        {
                            // Tickets with a null or empty Code are left out, so the list can hold
                            // fewer options than there are tickets; all contracts are kept.
                            if (ticket.Code != null && ticket.Code != "")
                            {
                                SelectListDataItem item = new SelectListDataItem();
                                item.Value = ticket.Id.ToString();
                                item.Text = ticket.Code;
                                answer.Add(item);
                            }
                        }

                        break;
                    }
                default:
                    {
                        isSucces = false;
                        errors = "SelectList type " + ajaxMessage.msgType + " not found.";
                        break;
                    }
            }

            if (!isSucces)
            {
                ajaxAnswer.msgClass = "SelectList";
                ajaxAnswer.msgType = ajaxMessage.msgType;
                ajaxAnswer.msgStatus = "NOK";
                ajaxAnswer.msgStatusMessage = errors;
            }
            else
            {
                ajaxAnswer.msgClass = "SelectList";
                ajaxAnswer.msgType = ajaxMessage.msgType;
                ajaxAnswer.msgStatus = "OK";
                ajaxAnswer.msgStatusMessage = string.Empty;

                // List of items, each item has value and text
                foreach (var item in answer)
                {
                    // The option's display text goes into name and its id into value. For example,
                    // a contract with Id 5 and Code C1 becomes name C1 and value 5.
                    AjaxMessageItem selectListItem = new AjaxMessageItem();
                    selectListItem.value = item.Value;
                    selectListItem.name = item.Text;
                    ajaxAnswer.msgData.Add(selectListItem);
                }
            }

            return ajaxAnswer;
        }
    }
}
