namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Values are fixed at 0..2, so a default Channel_Type is Local.
    /// </summary>
    public enum Channel_Type
    {
        ///<summary> 
        ///Локальное подключение (непосредственно к счетчику)
        ///</summary>
        Local = 0,

        ///<summary> 
        ///Удаленное подключение через dial-in соединение
        ///</summary>
        Remote = 1,

        ///<summary> 
        ///Удаленное соединение по протоколу TCP/IP
        ///</summary>
        RemoteIp = 2
    }
}
