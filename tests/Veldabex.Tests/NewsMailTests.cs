/*
 * Checks that a news mail's subject and body are filled from a NewsContext. The combiner writes
 * one value per placeholder key into a dictionary, and StringPatternFiller then replaces the
 * braced keys in each text with those values.
 */
using System;
using System.Collections.Generic;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using WELRODOR.Utils;
using Xunit;

namespace Veldabex.Tests
{
    public class NewsMailTests
    {
        [Fact]
        public void FillsTheNewsTemplateFromItsContext()
        {
            var mandatorId = Guid.NewGuid();
            var reader = new AffectedUser(42, "jdoe", "Doe", "Jane", 1031, "jane.doe@example.com", mandatorId);
            var context = new NewsContext("Big news", "Release 5", "All new features.", "The Editors", "01.02.2026",
                DateTime.Now, null, reader, 7, mandatorId);
            // The combiner joins the news context, its mail factory and the executing user. It
            // fills the dictionary passed on each call.
            var combiner = new MessagePlaceholderCombiner<INewsContext>(context, new NewsMailFactory(), new ActionExecutingUser());
            var placeholders = new List<string> { PlaceHolderKeys.Headline, PlaceHolderKeys.Title, PlaceHolderKeys.Body,
                PlaceHolderKeys.Author, PlaceHolderKeys.Date, PlaceHolderKeys.Firstname, PlaceHolderKeys.Lastname };
            const string subject = "{headline}: {title}";
            const string body = "Dear {firstname} {lastname}, {body} ({author}, {date})";
            var data = new Dictionary<string, string>();
            var recipient = new MailRecipient { UserId = 42, FirstName = "Jane", LastName = "Doe", LanguageId = 1031, MandatorId = mandatorId };

            // After this call the dictionary holds the values behind all seven keys: headline,
            // title, body, author and date from the context, and the two names.
            combiner.CombineMessageAndPlaceholders(subject, body, placeholders, data, recipient);

            Assert.Equal("Big news: Release 5", new StringPatternFiller(subject, placeholders, data).Fill());
            Assert.Equal("Dear Jane Doe, All new features. (The Editors, 01.02.2026)", new StringPatternFiller(body, placeholders, data).Fill());

            var mixedCase = new Dictionary<string, string>();
            combiner.CombineMessageAndPlaceholders("{Headline}: {TITLE}", body, placeholders, mixedCase, recipient);
            // Keys written in other case are still filled.
            Assert.Equal("Big news: Release 5", new StringPatternFiller("{Headline}: {TITLE}", placeholders, mixedCase).Fill());
        }
    }
}
