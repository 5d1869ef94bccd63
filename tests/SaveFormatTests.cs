/*
 * Writes values of several types with FileWriter, reads them back with FileReader into DataBlocks,
 * and checks how a reader skips nested blocks and gets past unreadable lines. Each test uses its
 * own temporary file named with a fresh GUID, so runs never share a file, and deletes it at the
 * end. Reading relies on the reader's currentBlock naming the block whose start tag it stands on.
 * CreateFromFileReader and SkipBlock then consume that block, leaving the reader at a known place
 * for the next call.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Wizards.SaveSystem;
using Xunit;

// The plain-text save format that level files, progress and options rest on (J34, J37).
public class SaveFormatTests
{
    [Fact]
    public void ValuesWrittenInABlockReadBackWithTheirTypesAndDefaults()
    {
        string file = Path.Combine(Path.GetTempPath(), "wizards-format-" + System.Guid.NewGuid() + ".txt");
        // The using ends the writer before the reader below opens the same path.
        using (var writer = new FileWriter(file))
        {
            writer.StartBlock("Outer");
            writer.WriteData("count", 3);
            writer.WriteData("ratio", 0.25f);
            writer.WriteData("flag", true);
            writer.WriteData("where", new GridPosition(2, -5));
            // The null grid position is written like any other value; below, reading it with a
            // default of (7,7) shows it comes back as the null position and is not treated as
            // missing.
            writer.WriteData("nowhere", GridPosition.NullGridPosition);
            writer.WriteData("at", new Vector3(1.5f, 0f, -2f));
            writer.WriteData("mode", Difficulty.Mode.hard);
            // Two WriteListData calls with the same key build one list, which FindList returns
            // below in the order it was written.
            writer.WriteListData("tiles", new GridPosition(1, 1));
            writer.WriteListData("tiles", new GridPosition(1, 2));
            // Inner is started before Outer is ended, so it is nested inside Outer in the file.
            writer.StartBlock("Inner");
            writer.WriteData("count", 9);
            writer.EndBlock();
            writer.EndBlock();
        }

        using (var reader = new FileReader(file))
        {
            Assert.Equal("Outer", reader.currentBlock);
            DataBlock outer = DataBlock.CreateFromFileReader(reader);
            // The value is 3 from Outer's own line, not Inner's 9, which is read only by the
            // second CreateFromFileReader call.
            Assert.Equal(3, outer.GetIntValueOrDefault("count"));
            Assert.Equal(0.25f, outer.GetFloatValueOrDefault("ratio", 0f));
            Assert.True(outer.GetBoolValueOrDefault("flag"));
            Assert.Equal(new GridPosition(2, -5), outer.GetGridPositionValueOrDefault("where"));
            Assert.Equal(GridPosition.NullGridPosition, outer.GetGridPositionValueOrDefault("nowhere", new GridPosition(7, 7)));
            Assert.Equal(new Vector3(1.5f, 0f, -2f), outer.GetVector3ValueOrDefault("at", Vector3.zero));
            Assert.Equal(Difficulty.Mode.hard, outer.GetEnumValueOrDefault("mode", Difficulty.Mode.easy));
            Assert.Equal(new[] { new GridPosition(1, 1), new GridPosition(1, 2) }, outer.FindList("tiles").valuesAsGridPosition.ToArray());
            // A key that was never written gives back the default passed in, here 42.
            Assert.Equal(42, outer.GetIntValueOrDefault("missing", 42));

            // The nested block stops the outer one; it is read on its own.
            Assert.Equal("Inner", reader.currentBlock);
            Assert.Equal(9, DataBlock.CreateFromFileReader(reader).GetIntValueOrDefault("count"));
        }
        File.Delete(file);
    }

    [Fact]
    public void SkippedBlockTakesItsNestedBlockAndUnreadableLinesAreOnlyLogged()
    {
        string file = Path.Combine(Path.GetTempPath(), "wizards-format-" + System.Guid.NewGuid() + ".txt");
        // Outer holds a nested Inner and a line after it; in Notes, two lines carry a second '='
        // and cannot be split into one key and one value, and a readable line follows them.
        File.WriteAllText(file, "<Outer>\ncount = 3\n<Inner>\ncount = 9\n</Inner>\nmore = 1\n</Outer>\n"
            + "<Notes>\nnote = a = b\nhint = c = d\nkept = 4\n</Notes>\n");

        using (var reader = new FileReader(file))
        {
            // SkipBlock has to pass Inner's own end tag and keep going to Outer's; stopping at
            // </Inner> would leave more = 1 and </Outer> to be read as what comes next.
            DataBlock.SkipBlock(reader);
            Assert.Equal("", reader.currentBlock); // at Outer's end tag, as after reading a block
            // One more line brings the reader onto Notes' start tag.
            reader.ReadLine();
            Assert.Equal("Notes", reader.currentBlock);
            // kept still reads as 4 after the two unreadable lines, so those lines do not end the
            // block early.
            Assert.Equal(4, DataBlock.CreateFromFileReader(reader).GetIntValueOrDefault("kept"));
        }
        File.Delete(file);
    }
}
