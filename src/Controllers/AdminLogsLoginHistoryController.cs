/*
 * Shows login history from the shared log store. Index lists every log whose LogType equals
 * Log.LogMsgTypes.LOGIN, newest first, and Details shows one entry by id; both copy the Log fields
 * one to one into LogViewModel.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Mvc;
using System.Net.Mail;
using System.Collections.Generic;
using MzCommon.MessageHandler;
using MzDataAccess;
using MzServiceTicker.Infrastructure.Session;
using MzServiceTicker.Infrastructure.BusinessObject;

using MzServiceTicker.DataViewModels;

using MzServiceTickerBusiness;

using MzServiceTickerModel;
using MzServiceTicker.Infrastructure;

namespace MzServiceTicker.Controllers
{
    public class AdminLogsLoginHistoryController : BaseController
    {
        private LogManager logManager = new LogManager();

        public ActionResult Index()
        {
            // Filter System
            DataOrderByFilter dataOrderByFilter = new DataOrderByFilter();
            // Descending DateTime puts the most recent login at the top of the list.
            dataOrderByFilter.AddFilterItem("DateTime", DataOrderByFilter.DataOrderByFilterDirection.Descending);
            DataWhereFilter dataWhereFilter = new DataWhereFilter();
            // Only the LogType value differs from the audit and error controllers; the filter
            // keeps login entries only.
            dataWhereFilter.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "LogType", DataWhereFilter.DataWhereFilterOperator.Equals, Log.LogMsgTypes.LOGIN);

            List<Log> list = logManager.List(dataWhereFilter, null, dataOrderByFilter);

            // Map To viewModel
            List<LogViewModel> vewModelList = new List<LogViewModel>();
            // Each Log becomes one LogViewModel with the same seven fields, keeping the query's
            // newest-first order.
            foreach (var record in list)
            {
                LogViewModel viewModel = new LogViewModel();
                viewModel.Id = record.Id;
                viewModel.DateTime = record.DateTime;
                viewModel.LogType = record.LogType;
                viewModel.Severity = record.Severity;
                viewModel.Source = record.Source;
                viewModel.Username = record.Username;
                viewModel.Message = record.Message;
                vewModelList.Add(viewModel);
            }

            return View(vewModelList);
        }

        public ActionResult Details(int id)
        {
            Log log = logManager.GetById(id);
            // Details does not check LogType, so any log id, not just login entries, can be opened
            // here; an unknown id leads to DeletedData.
            if (log == null) return RedirectToAction("DeletedData", "AppHome");
            else
            {
                LogViewModel viewModel = new LogViewModel();
                viewModel.Id = log.Id;
                viewModel.DateTime = log.DateTime;
                viewModel.LogType = log.LogType;
                viewModel.Severity = log.Severity;
                viewModel.Source = log.Source;
                viewModel.Username = log.Username;
                viewModel.Message = log.Message;
                return View(viewModel);
            }
        }
    }
}
