/*
 * One displayed comment with its date text, author, rating, body, visitor flag and encrypted id.
 */
namespace Veldabex.Web.ViewModel.DTO
{
    public class CommentEntry
    {
        public string CommentDate { get; set; }
        public string AuthorName { get; set; }
        public int Rating {get; set;}
        public string Comment {get; set;}
        public bool IsVisitor { get; set; }
        public string EncryptedId { get; set; }
    }
}
