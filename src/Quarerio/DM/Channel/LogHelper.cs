/*
 * Turns route and address parameters into readable text, both for logging and, through
 * RouteParams.Key, for comparing routes. Route arrays and lists go through DataUtils helpers down
 * to address arrays, and each address renders as its type name plus its address in parentheses.
 */
namespace Quarerio.DM.Channel
{
    using Common.Shared;
    using Quarerio.DM.Channel.Protocol;
    using System.Collections.Generic;

    public static class LogHelper
    {
        #region Функции для преобразования в строки

        public static string RouteParamsListToStr(RouteParams[] routeList)
        {
            return DataUtils.ObjectArrayToStr(routeList, RouteParamsToStr);
        }

        public static string RouteParamsListToStr(List<RouteParams> routeList)
        {
            return DataUtils.ObjectListToStr(routeList, RouteParamsToStr);
        }

        public static string RouteParamsToStr(RouteParams routeParams)
        {
            // A null route renders as an empty string rather than throwing.
            if(routeParams == null)
                return string.Empty;
            return $"Addresses=({AddressParamsListToStr(routeParams.Addresses)})";
        }

        public static string AddressParamsListToStr(AddressParams[] addressList)
        {
            return DataUtils.ObjectArrayToStr(addressList, AddressParamsToStr);
        }

        public static string AddressParamsToStr(AddressParams addressParams)
        {
            return $"AddressType={DataUtils.EnumToStr(addressParams.AddressType)}, Address=({addressParams.Address})";
        }

        #endregion
    }
}
