/*
 * Display model for one log entry, with the same fields ApplicationLog fills: time, type,
 * severity, source, username and message.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using MzServiceTickerModel;

namespace MzServiceTicker.DataViewModels
{
    public class LogViewModel
    {
        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public MzServiceTickerModel.Log.LogMsgTypes LogType { get; set; }
        public int Severity { get; set; }
        public string Source { get; set; }
        public string Username { get; set; }
        public string Message { get; set; }
    }
}
