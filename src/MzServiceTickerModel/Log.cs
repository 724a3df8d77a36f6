/*
 * A log row without audit fields, so BaseManager's Create skips the creator stamps for it.
 */
using System;

namespace MzServiceTickerModel
{
    public class Log
    {
        /// <summary>
        /// Stored by BaseManager as its position: ERROR 0, AUDIT 1, LOGIN 2. Reordering the members
        /// changes what the stored values mean.
        /// </summary>
        public enum LogMsgTypes
        {
            ERROR,
            AUDIT,
            LOGIN
        }

        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public LogMsgTypes LogType { get; set; }
        public int Severity { get; set; }
        public string Source { get; set; }
        public string Username { get; set; }
        public string Message { get; set; }
    }
}
