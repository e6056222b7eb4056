/*
 * Display data for one user: numeric id, full name, email, online and visitor flags, and an
 * encrypted id.
 */
using System;

namespace Veldabex.Web.ViewModel.DTO
{
    public class UserViewData
    {
        public int Id { get; set; }
        public String FullName { get; set; }
        public String Email { get; set; }
        public bool IsOnline { get; set; }
        public string EncryptedId { get; set; }
        public bool IsVisitor { get; set; }
    }
}
