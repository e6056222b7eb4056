using System.Linq;
using Veldabex.BizObjects.Mail;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    public class MailRecipientsTests
    {
        [Fact]
        public void AddUniqueRecipientsKeepsEachPersonOnce()
        {
            var recipients = new CustomMailRecipients();

            recipients.AddUniqueRecipients("news", MailRecipientType.To, new[]
            {
                new MailRecipient { UserId = 11 },
                new MailRecipient { UserId = 11, Email = "a@example.com" },
                new MailRecipient { Email = "EXTERN@example.com" },
                new MailRecipient { Email = "extern@example.com" },
                new MailRecipient { UserId = 12, Email = "b@example.com" }
            });

            Assert.Equal(new[] { 11, 0, 12 }, recipients["news"][MailRecipientType.To].Select(r => r.UserId));
        }
    }
}
