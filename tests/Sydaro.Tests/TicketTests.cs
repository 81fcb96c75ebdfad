/*
 * Checks that cloning a ticket gives a separate object keeping every property plus the cause,
 * status and message set through setters, and that a file ticket's clone owns its own
 * SubmissionFile, with a null File staying null.
 */
using System;
using Sydaro.Infinity.Ticket;
using Xunit;

namespace Sydaro.Tests
{
    public class TicketTests
    {
        [Fact]
        public void TicketCopyKeepsEveryField()
        {
            var ticket = new InfinityTicket { UniqueId = Guid.NewGuid(), Version = InfinityTicket.CurrentVersion, ClassType = "file", ClassId = "42" };
            ticket.setCause(7);
            ticket.setStatus(1);
            ticket.setMessage("queued");

            // Clone returns object, so the result is cast back before its fields are compared.
            var copy = (InfinityTicket)ticket.Clone();

            Assert.NotSame(ticket, copy);
            Assert.Equal(ticket.UniqueId, copy.UniqueId);
            Assert.Equal(ticket.Version, copy.Version);
            Assert.Equal("file", copy.ClassType);
            Assert.Equal("42", copy.ClassId);
            Assert.Equal(7, copy.getCause());
            Assert.Equal(1, copy.getStatus());
            Assert.Equal("queued", copy.getMessage());
        }

        [Fact]
        public void FileTicketCloneCopiesItsSubmissionFile()
        {
            var ticket = new InfinityFileTicket { File = new SubmissionFile("ab12") };
            ticket.setStatus(3);

            var clone = (InfinityFileTicket)ticket.Clone();
            // The original's hash must stay "ab12", which holds only if Clone copies the
            // SubmissionFile rather than sharing it.
            clone.File.SHA256Hash = "ffff";

            Assert.NotSame(ticket.File, clone.File);
            Assert.Equal("ab12", ticket.File.SHA256Hash);
            Assert.Equal(3, clone.getStatus());
            Assert.Null(((InfinityFileTicket)new InfinityFileTicket().Clone()).File);
        }
    }
}
