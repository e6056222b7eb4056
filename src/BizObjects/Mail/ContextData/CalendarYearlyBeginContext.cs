using System;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class CalendarYearlyBeginContext : CoordinatedMailContext
    {
        public string ItemName { get; private set; }
        public DateTime? StartOfCertification { get; private set; }
        public DateTime? EndOfCertification { get; private set; }
    }
}
