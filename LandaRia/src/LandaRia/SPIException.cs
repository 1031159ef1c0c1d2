using System;

namespace LandaRia
{
    /// <summary>
    /// An error of the product. Building one records it as the thread's error on the SPIBase and
    /// logs it.
    /// </summary>
    public class SPIException : Exception
    {
        public SPIBase.EventSeverity EventSeverity { get; }

        public SPIException(SPIBase cSPI, Exception InnerException, int ErrNo = 0, string Desc = "",
                            SPIBase.EventSeverity EventSeverity = SPIBase.EventSeverity.Undefined, SPIBase.EventCategory EventCategory = SPIBase.EventCategory.Undefined)
            : base(BuildMessage(ErrNo, Desc, InnerException), InnerException)
        {
            this.EventSeverity = EventSeverity;
            cSPI?.ErrRecord(this, EventCategory);
        }

        private static string BuildMessage(int ErrNo, string Desc, Exception InnerException)
        {
            string Msg = (ErrNo != 0 ? "Error " + ErrNo.ToString() + ": " : "") + (Desc ?? "");
            if (InnerException is not null)
                Msg += (Msg.Length > 0 && !Msg.EndsWith(" ") ? " " : "") + InnerException.Message;
            return Msg;
        }

        /// <summary>The messages of the exception and its inner exceptions, each once, for showing to a user</summary>
        public static string SPI_ExceptionMessage(Exception Exception)
        {
            string Msg = "";
            for (; Exception is not null; Exception = Exception.InnerException)
                if (!Msg.Contains(Exception.Message))
                    Msg += (Msg.Length > 0 && !Msg.EndsWith(" ") ? " " : "") + Exception.Message;
            return Msg;
        }
    }
}
