/*
 * Plain data holders for a device journal: JournalDevice keeps a list of EventJournal entries,
 * each with an event type and a timestamp, and four subclasses add details for their kind, such as
 * a time shift in seconds, a user name, or a meter's type, point and number. None of these types
 * has behaviour, so callers fill the public fields directly.
 */
using System;
using System.Collections.Generic;

using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{

#region Журнал

    #region  JournalDevice

    [ExcludeObfuscation]
    public class JournalDevice
    {
        #region Public fields
        
          /// <summary>
          /// Created empty with each JournalDevice, so callers can Add without a null check; the
          /// list is typed by the base class, so derived entries must be cast back to read their
          /// extra fields.
          /// </summary>
          public List<EventJournal> Events = new List<EventJournal>();

        #endregion

    }

    #endregion

    #region EventJournal

    [ExcludeObfuscation]
    public class EventJournal
    {
        #region Public fields
        public EventJournalType EventType;
        /// <summary>
        /// Starts at DateTime.MinValue, which is also the DateTime default, and keeps that value
        /// until a caller assigns one.
        /// </summary>
        public DateTime DateTime = DateTime.MinValue;
        #endregion
    }

    #endregion

    #region EventJournalCorrectTimeDevice

    [ExcludeObfuscation]
    public class EventJournalCorrectTimeDevice : EventJournal
    {
        #region Public fields

        /// <summary>
        /// Сдвиг времени счетчика. В секундах
        /// </summary>
        public double ShiftTime;

        #endregion
    }

    #endregion

    #region EventJournalParameterize

    [ExcludeObfuscation]
    public class EventJournalParameterize : EventJournal
    {
        #region Public fields

         /// <summary>
         /// Starts as an empty string rather than null, as do the string fields of the other
         /// subclasses, so reading it before assignment never yields null.
         /// </summary>
         public string UserName = string.Empty;

        #endregion
    }

    #endregion

    #region EventJournalCorrectPassword

    [ExcludeObfuscation]
    public class EventJournalCorrectPassword : EventJournal
    {
        #region Public fields

        public string  UserName = string.Empty;

        #endregion Public fields
    }

    #endregion

    #region EventJournalCorrectTimeMeter

    [ExcludeObfuscation]
    public class EventJournalCorrectTimeMeter : EventJournal
    {
        #region Public fields

        public int     MeterType;
        /// <summary>
        /// Сдвиг времени счетчика. В секундах
        /// </summary>
        public double  ShiftTime;
        public string  PointName   = string.Empty;
        public string  MeterNumber = string.Empty;

        #endregion Public fields
    }

    #endregion
  
#endregion

}
