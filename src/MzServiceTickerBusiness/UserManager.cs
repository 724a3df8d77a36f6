/*
 * Checks a login against the User table and records the time of each successful login.
 */
using System;
using System.Linq;

using MzCommon.MessageHandler;
using MzDataAccess;
using MzServiceTickerModel;

namespace MzServiceTickerBusiness
{
    public class UserManager : BaseManager<User>
    {
        /// <summary>
        /// The enabled user with that user name and password, or null with the reason in message.
        /// </summary>
        public User Authenticate(string username, string password, out string message)
        {
            DataWhereFilter whereFilter = new DataWhereFilter();
            whereFilter.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "Username", DataWhereFilter.DataWhereFilterOperator.Equals, username);
            User user = List(whereFilter).FirstOrDefault();

            // An unknown name, a disabled user and a wrong password all give the same UserNotFound
            // message. The password is coded through MzAlmChecker before it is compared, so
            // Password holds the coded form.
            if (user == null || !user.Enabled || user.Password != MzAlmChecker.MzAlmChecker.GetCodedPassword(password))
            {
                message = MessageGetter.GetErrorMessage("UserNotFound");
                return null;
            }

            // Update writes the whole user back, which also stamps the last-change fields.
            user.LastLogon = DateTime.Now;
            Update(user.Id, user);

            message = string.Empty;
            return user;
        }
    }
}
