/*
 * Checks how SeparateStream splits written bytes into parts from a factory, and which start and
 * end events it raises.
 */
using System.Collections.Generic;
using System.IO;
using SqlScripDBLogic;
using Xunit;

namespace SqlScripter.Tests
{
    public class SeparateStreamTests
    {
        [Fact]
        public void PartsAreSplitOnlyBetweenWritesAndEachIsStartedAndEnded()
        {
            var parts = new List<MemoryStream>();
            var events = new List<string>();
            // The factory gets each new part's index and the size limit is 10 bytes. The list
            // grows in step with the index, so parts[i] is the stream just added.
            var stream = new SeparateStream(i => { parts.Add(new MemoryStream()); return parts[i]; }, 10, null);
            stream.PartStarted += (sender, e) => events.Add("start " + e.PartIndex);
            stream.PartEnded += (sender, e) => events.Add("end " + e.PartIndex);

            stream.Write(new byte[6], 0, 6);
            stream.Write(new byte[4], 0, 4);
            stream.Write(new byte[1], 0, 1);
            stream.Write(new byte[25], 0, 25);
            stream.Write(new byte[3], 0, 3);
            stream.Dispose();
            // Disposing a second time must raise no further events.
            stream.Dispose();

            // Trace: 6 and 4 bytes fill part 0 to exactly 10. The 1-byte write would pass the
            // limit, so it opens part 1. The 25-byte write would pass it again and goes whole into
            // part 2, though it exceeds 10, because a write is never cut. The final 3 bytes start
            // part 3.
            Assert.Equal(new[] { 10L, 1L, 25L, 3L }, parts.ConvertAll(p => (long)p.ToArray().Length));
            Assert.Equal(new[] { "start 0", "end 0", "start 1", "end 1", "start 2", "end 2", "start 3", "end 3" }, events);
            // Length counts the bytes of all parts together: 10 + 1 + 25 + 3 = 39.
            Assert.Equal(39, stream.Length);
        }

        [Fact]
        public void ClosingWithoutWritesStillGivesOnePart()
        {
            var events = new List<string>();
            var stream = new SeparateStream(i => new MemoryStream(), 10, null);
            stream.PartStarted += (sender, e) => events.Add("start " + e.PartIndex);
            stream.PartEnded += (sender, e) => events.Add("end " + e.PartIndex);

            stream.Dispose();

            Assert.Equal(new[] { "start 0", "end 0" }, events);
        }
    }
}
