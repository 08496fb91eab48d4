/*
 * Runs the build job on drawings written in the test text format, then reads the saved drawing
 * back line by line. The checks cover where each sheet is inserted, which blocks and layouts it
 * gets, and how each layout's viewport frames it. BuildNewFile starts the host, builds into a new
 * file and returns the lines of Multisheet_Master.dwg from the first item's folder. Records cuts
 * out the lines under one layout or block header. Other tests build into the open drawing, skip
 * empty sources, or lose a file before the build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AcadStandIn;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using GarroRen.Models;
using GarroRen.Services;
using Xunit;
using static MultisheetBuilder.Tests.TestSupport;

namespace MultisheetBuilder.Tests;

/// <summary>The build job: MasterDwgBuilder as MainForm's Build calls it, checked on the saved drawing's records.</summary>
public class MasterDwgBuilderTests
{
    /// <summary>
    /// Each report is recorded as text together with its step and total, so tests can check both
    /// the order and the count.
    /// </summary>
    private sealed class Progress : IBuildProgress
    {
        public readonly List<string> Messages = new();

        public void Report(string message, int current, int total) => Messages.Add($"{message} [{current}/{total}]");
    }

    /// <summary>
    /// The items are given out of order (3, 1, 2), so the results show that the build follows
    /// Order, not list position.
    /// </summary>
    private static List<SheetSourceItem> Sheets(string a, string b) => new()
    {
        new SheetSourceItem { FilePath = b, DisplayFileName = "b.dwg", SourceName = "Model", Order = 3 },
        new SheetSourceItem { FilePath = a, DisplayFileName = "a.dwg", SourceName = "Model", Order = 1 },
        new SheetSourceItem { FilePath = a, DisplayFileName = "a.dwg", SourceName = "Sheet 1", Order = 2 },
    };

    private static string[] BuildNewFile(List<SheetSourceItem> sheets, BuildSettings settings, Progress? progress = null)
    {
        Host.Start(Plugin, null);
        var output = CommandLine(() => new MasterDwgBuilder().Build(sheets, settings, false, progress ?? new Progress()));
        // The master is looked for next to the first item's file, and its path must also appear on
        // the command line.
        var master = Path.Combine(Path.GetDirectoryName(sheets[0].FilePath)!, "Multisheet_Master.dwg");
        Assert.Contains(master, output);
        return File.ReadAllLines(master);
    }

    private static string[] Records(string[] lines, string header)
    {
        // Takes the lines after the header up to the next layout or block header. A header that is
        // absent gives an empty array.
        return lines.SkipWhile(l => l != header).Skip(1).TakeWhile(l => !l.StartsWith("layout ") && !l.StartsWith("block ")).ToArray();
    }

    [Fact]
    public void Merge_NewFile_PlacesTheSheetsSideBySide_WithOneLayoutEach()
    {
        var (a, b) = SampleDrawings(NewFolder());
        var progress = new Progress();

        var master = BuildNewFile(Sheets(a, b), new BuildSettings { InsertAsXref = false }, progress);

        // Each sheet's lower-left corner is placed 150 units to the right of the previous sheet's
        // right edge, at y 0. For example, a.dwg Model spans 0 to 1000, so Sheet 1 goes at 1150
        // and ends at 1570. b.dwg starts at 500,500, so inserting it at 1220,-500 puts its corner
        // at 1720,0.
        Assert.Equal(new[] { "insert 0 0 a", "insert 1150 0 a - Sheet 1", "insert 1220 -500 b" }, Records(master, "layout Model"));
        Assert.Equal(new[] { "line 0 0 1000 0", "line 0 0 1000 500" }, Records(master, "block a"));
        Assert.Equal(new[] { "line 0 0 420 0", "line 420 0 420 297", "line 0 297 0 0" }, Records(master, "block a - Sheet 1"));
        Assert.Equal(new[] { "line 500 500 2500 1500" }, Records(master, "block b"));
        // No trailing "off": each layout's viewport is switched on, so the layout shows its sheet.
        Assert.Equal(new[] { "viewport 500 250 1000 500 500 250 1" }, Records(master, "layout a"));
        // In each viewport the first pair equals half the paper size, and the third pair is the
        // middle of the sheet where it now lies. For Sheet 1, 420 wide placed at 1150, that gives
        // 1150 + 210 = 1360. For b, its middle 1500,1000 moved by 1220,-500 gives 2720,500.
        Assert.Equal(new[] { "viewport 210 148.5 420 297 1360 148.5 1" }, Records(master, "layout a - Sheet 1"));
        Assert.Equal(new[] { "viewport 1000 500 2000 1000 2720 500 1" }, Records(master, "layout b"));
        // Three reads plus one save make four reports. The first read is a.dwg Model, the item
        // with Order 1.
        Assert.Equal(4, progress.Messages.Count);
        Assert.StartsWith("Reading a.dwg - Model (1 of 3)", progress.Messages[0]);
        Assert.StartsWith("Saving ", progress.Messages[3]);
    }

    [Fact]
    public void Xref_AttachesModelSheets_ButCopiesLayoutSheets()
    {
        var (a, b) = SampleDrawings(NewFolder());

        // With InsertAsXref, the Model sources become xrefs to their files, while the layout sheet
        // is still copied as its three lines.
        var master = BuildNewFile(Sheets(a, b), new BuildSettings { InsertAsXref = true, CreateLayoutPerSheet = false });

        Assert.Equal(new[] { "xref " + a }, Records(master, "block a"));
        Assert.Equal(new[] { "xref " + b }, Records(master, "block b"));
        Assert.Equal(3, Records(master, "block a - Sheet 1").Length);
        // master is an array of lines, so this checks that no line is exactly "layout a": with
        // CreateLayoutPerSheet off, no layouts are made.
        Assert.DoesNotContain("layout a", master);
    }

    [Fact]
    public void FixedPaper_FitsEachSheetOnThePaper()
    {
        var (a, b) = SampleDrawings(NewFolder());
        var settings = new BuildSettings
        {
            LayoutSizeMode = LayoutSizeMode.FixedPaper, FixedPaperName = "A3 Landscape", FixedPaperWidth = 420, FixedPaperHeight = 297
        };

        // Each sheet is scaled by the smaller ratio that fits 420 x 297. a.dwg Model, 1000 x 500,
        // gives min(0.42, 0.594) = 0.42. b.dwg, 2000 x 1000, gives 0.21. Sheet 1 is already 420 x
        // 297 and keeps 1.
        var master = BuildNewFile(Sheets(a, b), settings);

        Assert.Equal(new[] { "viewport 210 148.5 420 297 500 250 0.42" }, Records(master, "layout a"));
        Assert.Equal(new[] { "viewport 210 148.5 420 297 1360 148.5 1" }, Records(master, "layout a - Sheet 1"));
        Assert.Equal(new[] { "viewport 210 148.5 420 297 2720 500 0.21" }, Records(master, "layout b"));
    }

    [Fact]
    public void CurrentDrawing_TakesFreeNames_AndReplacesRefusedCharacters()
    {
        var folder = NewFolder();
        var a = Drawing(folder, "a.dwg", "layout Model", "line 0 0 10 10", "layout A/B", "line 0 0 5 5");
        var sheets = new List<SheetSourceItem>
        {
            new() { FilePath = a, DisplayFileName = "a.dwg", SourceName = "Model", Order = 1 },
            new() { FilePath = a, DisplayFileName = "a.dwg", SourceName = "A/B", Order = 2 },
        };
        Host.Start(Plugin, null);

        // The build runs twice into the open drawing. The second run takes free names with a (2)
        // suffix and starts placing again at x 0.
        new MasterDwgBuilder().Build(sheets, new BuildSettings(), true, new Progress());
        new MasterDwgBuilder().Build(sheets, new BuildSettings(), true, new Progress());

        var saved = Path.Combine(folder, "current.dwg");
        Application.DocumentManager.MdiActiveDocument.Database.SaveAs(saved, DwgVersion.Current);
        var lines = File.ReadAllLines(saved);
        // The slash in layout A/B becomes an underscore. a - A_B sits at 160 because a.dwg's Model
        // ends at 10 and the gap is 150. Layout1 belongs to the open drawing and stays ahead of
        // the new layouts, and no master file is written.
        Assert.Equal(new[] { "insert 0 0 a", "insert 160 0 a - A_B", "insert 0 0 a (2)", "insert 160 0 a - A_B (2)" }, Records(lines, "layout Model"));
        Assert.Equal(new[] { "layout Model", "layout Layout1", "layout a", "layout a - A_B", "layout a (2)", "layout a - A_B (2)" },
            lines.Where(l => l.StartsWith("layout ")));
        Assert.False(File.Exists(Path.Combine(folder, "Multisheet_Master.dwg")));
    }

    [Fact]
    public void EmptySheets_AreSkipped_AndNothingDrawnAtAllIsAnError()
    {
        var (a, b) = SampleDrawings(NewFolder());
        var empty = Drawing(Path.GetDirectoryName(a)!, "empty.dwg", "layout Model", "layout Frame", "viewport 10 10 20 20 0 0 1");
        var progress = new Progress();

        var master = BuildNewFile(new List<SheetSourceItem>
        {
            new() { FilePath = empty, DisplayFileName = "empty.dwg", SourceName = "Frame", Order = 1 },
            new() { FilePath = b, DisplayFileName = "b.dwg", SourceName = "Model", Order = 2 },
        }, new BuildSettings(), progress);

        // empty.dwg's Frame holds only a viewport and is skipped. That leaves b first, shifted by
        // -500,-500 to bring its corner at 500,500 to the origin.
        Assert.Equal(new[] { "insert -500 -500 b" }, Records(master, "layout Model"));
        Assert.Contains(progress.Messages, m => m.StartsWith("Skipped empty.dwg - Frame"));

        var onlyEmpty = new List<SheetSourceItem> { new() { FilePath = empty, DisplayFileName = "empty.dwg", SourceName = "Model", Order = 1 } };
        // When every source is empty, Build throws instead of saving.
        var error = Assert.Throws<InvalidOperationException>(() => new MasterDwgBuilder().Build(onlyEmpty, new BuildSettings(), false, progress));
        Assert.Equal("None of the selected sources has anything drawn.", error.Message);
    }

    [Fact]
    public void ASourceRemovedAfterAnalyze_StopsTheBuild_BeforeAnyMasterIsWritten()
    {
        var (a, b) = SampleDrawings(NewFolder());
        File.Delete(b);

        // b.dwg is deleted after the items were made. The build then throws an IO error and no
        // master file appears, so every source is read before anything is saved.
        Assert.ThrowsAny<IOException>(() => new MasterDwgBuilder().Build(Sheets(a, b), new BuildSettings(), false, new Progress()));

        Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(a)!, "Multisheet_Master.dwg")));
    }
}
