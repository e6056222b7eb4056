/*
 * Describes a mail template for listing: its id, code key, name, a name-or-code-key display text,
 * and whether and how it is a variant.
 */
using System;

using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    public class MailTemplatelnfo
    {
        public Guid Id { get; set; }
        public string CodeKey { get; set; }
        public string Name { get; set; }
        public string NameOrCodeKey { get; set; }

        public bool IsVariantTemplate { get; set; }
        public MailTemplateVariantType? VariantType { get; set; }
    }
}
