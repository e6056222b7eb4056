/*
 * Collects extra mail header key/value pairs and serialises them into one string. The constructor
 * adds a sensitivity entry, keyed and valued by the enum descriptions. GetAdditionalMailHeaders
 * then writes each pair as key, KeyValueSplitter, value, KeyValueDelimiter, in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Veldabex.BizObjects.Mail.MessageHeader
{
    [ComVisible(true)]
    public class MessageHeaderDecorator : IMessageHeaderDecorator
    {
        /// <summary>
        /// List of informations about the message header.
        /// </summary>
        public List<System.Collections.Generic.KeyValuePair<String, String>> HeaderInformations { get; private set; }

        public MessageHeaderDecorator(MessageSensitivityLevel sensitivityLevel)
        {
            HeaderInformations = new List<KeyValuePair<string, string>>();
            // With Normal the list stays empty, so GetAdditionalMailHeaders returns an empty
            // string.
            if (sensitivityLevel != MessageSensitivityLevel.Normal)
            {
                HeaderInformations.Add(new KeyValuePair<string, string>(MessageHeaderKeys.Sensitivity.GetDescription(), sensitivityLevel.GetDescription()));
            }
        }

        public string GetAdditionalMailHeaders()
        {
            StringBuilder builder = new StringBuilder();
            foreach (var item in HeaderInformations)
            {
                builder.Append(item.Key).Append(MailMessageKeys.KeyValueSplitter);
                // Every pair, the last included, ends with the delimiter, so splitting the result
                // on it leaves a trailing empty segment.
                builder.Append(item.Value).Append(MailMessageKeys.KeyValueDelimiter);
            }
            return builder.ToString();
        }
    }
}
