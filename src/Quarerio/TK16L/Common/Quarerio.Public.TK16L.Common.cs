using System;
using Microsoft.Win32;
using Quarerio.Common.Shared;

namespace Quarerio.TK16L.Common
{
    public static class Common
    {
        /// <summary>
        ///     Извлекает значение параметра его имени в строке, содержащей список параметров.
        /// Дополнительные параметры через разделяются запятыми.
        /// Параметр с именем имели вид:
        /// <code>имя_параметра(значение_параметра)</code>
        /// Например:
        ///     "IMEI(004401023432983),Address(2),REVISION(1.22)" - в этой строке присутствуют три параметра.
        /// Значения параметров искомый параметр равны 004401023432983, 2, 1.22 соответственно
        /// </summary>
        /// <param name="listParams">Строка, содержащая список параметров</param>
        /// <param name="paramName">Имя параметра</param>
        /// <param name="paramValue">
        ///     Значение параметра. Устанавливается значение только в случае, если функция возвращает true
        /// </param>
        /// <returns>
        ///     true - параметр с заданным именем первден в строке
        /// </returns>
        public static bool GetInfoValue(string listParams, string paramName, out string paramValue)
        {
            paramValue = string.Empty;
            if (listParams == null)
                return false;
            // The opening parenthesis is part of the key, so "Address" does not match
            // "AddressExt(...)". The first occurrence wins, and the value ends at the first ")"
            // after it. For example, "IMEI(0044),Address(2)" with "Address" gives "2".
            string kay = string.Format("{0}(", paramName);
            int index = listParams.IndexOf(kay, StringComparison.Ordinal);
            if (index == -1)
                return false;
            index += kay.Length;
            int i2 = listParams.IndexOf(')', index);
            if (i2 == -1)
                return false;
            paramValue = listParams.Substring(index, i2 - index);
            return true;
        }
    }

    public static class Password
    {
        private const string _rootPassword = "<ROOT_PASSWORD>";
        private const string _adminPasswordDefault = "serverpassword";
        private const string _supportPasswordDefault = "supportpassword";
        private const string _userPasswordDefault = "16l";

        /// <summary>
        ///     Возвращает имя пользователя
        /// </summary>
        /// <param name="userType"></param>
        /// <returns></returns>
        public static string GetUserName(UserType userType)
        {
            if (userType==UserType.Admin)
                return "admin";
            if (userType == UserType.Support)
                return "support";
            if (userType == UserType.User)
                return "tk";
            // Other user types fall back to the settings string of the enum value.
            return SettingsAttribute.EnumToStr(userType);
        }

        public static void GetPasswordLocation(UserType userType, out string registrySubKey, out string registryParamName)
        {
            string userName = GetUserName(userType);
            // For Admin this gives subkey Comm\Security\UserAccounts\admin with value Passwd.
            registrySubKey = string.Format(@"Comm\Security\UserAccounts\{0}", userName);
            registryParamName = @"Passwd";
        }

        public static string GetPasswordDefault(UserType userType)
        {
            if (userType == UserType.Admin)
                return _adminPasswordDefault;
            if (userType == UserType.Support)
                return _supportPasswordDefault;
            if (userType == UserType.User)
                return _userPasswordDefault;
            return string.Empty;
        }

        /// <summary>
        /// Проверка пароля
        /// </summary>
        /// <param name="password"></param>
        /// <param name="userType">
        /// Тип польователя, соответствующий паролю.
        /// Устанавливается только в случае возвращения true
        /// </param>
        /// <returns></returns>
        public static bool CheckPassword(string password, out UserType userType)
        {
            userType = UserType.None;
            try
            {
                // The root password is checked first and grants Admin without reading the
                // registry.
                if (password == _rootPassword)
                {
                    userType = UserType.Admin;
                    return true;
                }

                RegistryKey lm = Registry.LocalMachine;

                object[] uss = SettingsAttribute.GetValues(typeof(UserType));
                if (uss == null || uss.Length == 0)
                    return false;

                // Types are tried in the order GetValues returns them. A missing key or value
                // falls back to that type's default password. The first type whose password equals
                // the input wins.
                foreach (UserType ust in uss)
                {
                    string registrySubKey = string.Empty;
                    string registryParamName = string.Empty;
                    object registryPass = null;
                    GetPasswordLocation(ust, out registrySubKey, out registryParamName);
                    RegistryKey rKey = lm.OpenSubKey(registrySubKey);
                    if (rKey != null)
                    {
                        registryPass = rKey.GetValue(registryParamName);
                    }
                    string pass = string.Empty;
                    if (registryPass == null)
                    {
                        pass = GetPasswordDefault(ust);
                    }
                    else
                        pass = Convert.ToString(registryPass);
                    if (pass == password)
                    {
                        userType = ust;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error is logged and reported as a failed check, with userType left as None.
                BelrilixDiagnose.WriteException("Check password", ex);
            }

            return false;
        }
    }
}
