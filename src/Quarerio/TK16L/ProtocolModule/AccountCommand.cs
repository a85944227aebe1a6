namespace Quarerio.TK16L.ProtocolModule {
    public enum AccountCommand : int {
        None = 0x0000,
        ReadJournal=0x0001, //ЧТЕНИЕ ЖУРНАЛА
        ReadTimeSourceState = 0x0002, //ЗАПРОС СОСТОЯНИЯ ИСТОЧНИКА ВРЕМЕНИ
        WriteFile = 0x0003, //ЗАПИСЬ ФАЙЛА
    }
    /// <summary>
    /// Each answer code except None is its command code with bit 0x8000 set, e.g. ReadJournal
    /// 0x0001 answers as 0x8001.
    /// </summary>
    public enum AccountCommandAnswer : int {
        None=0x00,
        ReadJournal = 0x8001,
        ReadTimeSourceState = 0x8002,
        WriteFile= 0x8003,
    }
    public enum ResultCode : int {
        OK = 0x00, //отработала
        EncorrectFormatCommand=0x02, //некорректный формат
        UnknownNumberCommand=0x03,
        DataBaseError = 0x04, //ошибка базы данных
        Fail = 0xFF, //программная ошибка
    }
}
