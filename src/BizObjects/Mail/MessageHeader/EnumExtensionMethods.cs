/*
 * Reads the DescriptionAttribute text attached to an enum member by reflection, and falls back to
 * the member's name when no such attribute exists.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.MessageHeader
{
    [ComVisible(true)]
    public static class EnumExtensionMethods
    {
        /// <summary>
        /// Gets the description of enum.
        /// </summary>
        /// <param name="GenericEnum">The generic enum.</param>
        /// <returns>name of the description attribute or the enum itself</returns>
        public static String GetDescription(this System.Enum GenericEnum)
        {
            // The member is looked up by its ToString name. An undefined or combined flags value
            // gives a name such as "3", which matches no member, so the array is empty and the
            // name fallback runs.
            System.Reflection.MemberInfo[] memberInfo = GenericEnum.GetType().GetMember(GenericEnum.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                object[] _Attribs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (_Attribs != null && _Attribs.Count() > 0)
                {
                    return ((System.ComponentModel.DescriptionAttribute)_Attribs.ElementAt(0)).Description;
                }
            }
            // Reached both when there is no matching member and when the member has no
            // DescriptionAttribute.
            return GenericEnum.ToString();
        }
    }
}
