/*
 * Console entry point whose asynchronous Main runs no statements and returns immediately.
 */
using System.Threading.Tasks;
using Veldabex.BizObjects;
using Dapper;

namespace CleanupUsersMerged
{
    internal class Program
    {
        static async Task Main(string[] args)
        {



            



        }
        
        }
}
