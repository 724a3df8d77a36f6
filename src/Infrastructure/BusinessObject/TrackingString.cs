/*
 * Builds a localized audit sentence for any object that exposes CreatedBy, CreateDateTime,
 * LastChangedBy and LastChangeDateTime properties. The properties are read by reflection, so view
 * models declaring those four names qualify.
 */
using System;

using MzCommon.MessageHandler;

namespace MzServiceTicker.Infrastructure.BusinessObject
{
    public static class TrackingString
    {
        /// <summary>
        /// metodo general que debe ser llamado cuando se lee la version de la pantalla de algun business object
        /// 
        /// es un problema si esta nullable??
        /// </summary>
        /// <param name="businessObject"></param>
        /// <returns></returns>
        public static string GetObjectTrackingString(object businessObject)
        {
            string trackingString = string.Empty;

            // GetProperty returns null for a name the type lacks, so the GetValue call throws a
            // NullReferenceException. The two "by" properties must also hold strings, or the cast
            // throws.
            string createBy = (string)businessObject.GetType().GetProperty("CreatedBy").GetValue(businessObject);
            // Convert.ToDateTime turns a null value into DateTime.MinValue, so these nullable
            // locals always end up with a value.
            DateTime? createDateTime = Convert.ToDateTime(businessObject.GetType().GetProperty("CreateDateTime").GetValue(businessObject));

            string lastChangedBy = (string)businessObject.GetType().GetProperty("LastChangedBy").GetValue(businessObject);
            DateTime? lastChangeDateTime = Convert.ToDateTime(businessObject.GetType().GetProperty("LastChangeDateTime").GetValue(businessObject));

            // With CreatedBy u1, the result is "<CreatedBy text> u1 <CreateDateTime text> <date>",
            // and a set LastChangedBy appends ". <LastChangedBy text> ...". With only
            // LastChangedBy set, the result starts with ". ", and with neither set it is empty.
            if (!string.IsNullOrEmpty(createBy))
            {
                trackingString += MessageGetter.GetMessage("Object.CreatedBy") + " " + createBy + " "
                        + MessageGetter.GetMessage("Object.CreateDateTime") + " " + createDateTime.ToString();
            }

            if (!string.IsNullOrEmpty(lastChangedBy))
            {
                trackingString += ". " + MessageGetter.GetMessage("Object.LastChangedBy") + " " + lastChangedBy + " "
                        + MessageGetter.GetMessage("Object.LastChangeDateTime") + " " + lastChangeDateTime.ToString();
            }

            return trackingString;
        }
    }
}
