using System;
using System.IO;
using System.Security.Cryptography;
using Sydaro.Infinity.Ticket;

namespace TicketClone
{
    /// <summary>
    /// Makes a file ticket for a file, clones it and changes the clone, to show that the original
    /// keeps its own status and SubmissionFile.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: mono TicketClone.exe FILE");
                return 1;
            }
            var ticket = new InfinityFileTicket { UniqueId = Guid.NewGuid(), Version = InfinityTicket.CurrentVersion, ClassType = "file", ClassId = Path.GetFileName(args[0]) };
            using (var sha256 = SHA256.Create())
            using (var file = File.OpenRead(args[0]))
                ticket.File = new SubmissionFile(BitConverter.ToString(sha256.ComputeHash(file)).Replace("-", "").ToLowerInvariant());

            var clone = (InfinityFileTicket)ticket.Clone();
            clone.setStatus(1);
            clone.File.SHA256Hash = new string('0', 64);

            foreach (var shown in new[] { Tuple.Create("original", ticket), Tuple.Create("clone", clone) })
                Console.WriteLine("{0,-8} {1} {2} status {3} sha256 {4}", shown.Item1, shown.Item2.UniqueId, shown.Item2.ClassId, shown.Item2.getStatus(), shown.Item2.File.SHA256Hash);
            return 0;
        }
    }
}
