/*
 * Checks the rules the dialogs rest on. These are how the licence service judges a missing, short
 * or wrongly signed key, how the interface language is stored and read back, and which sources
 * Analyze reports for a file. StoredFolder is the folder under the tests' data folder that holds
 * license.txt and ui-lang.txt.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using GarroRen.Services;
using Xunit;
using static MultisheetBuilder.Tests.TestSupport;

namespace MultisheetBuilder.Tests;

/// <summary>The rules the jobs rest on: the licence check, the kept language, and what Analyze finds in a file.</summary>
public class ServiceRuleTests
{
    private static readonly string StoredFolder = Path.Combine(DataFolder, "TalreBex", "MultisheetBuilder");

    [Fact]
    public void Licence_NoStoredKey_IsMissing_AndAShortKeyIsRefusedBeforeAnyCall()
    {
        // Forget clears any stored state first, so CheckStored finds no key and reports missing.
        // The padded short key is refused as invalid, and since no service call is made, Offline
        // stays false.
        LorlavexLicenseService.Forget();

        var stored = LorlavexLicenseService.CheckStored();
        var shortKey = LorlavexLicenseService.Activate(" ab-c ");

        Assert.False(stored.IsAllowed);
        Assert.Equal("missing", stored.Code);
        Assert.False(shortKey.IsAllowed);
        Assert.Equal("invalid", shortKey.Code);
        Assert.False(shortKey.Offline);
    }

    [Fact]
    public void Licence_AStateFileWithAWrongSignature_IsNotTrusted()
    {
        Directory.CreateDirectory(StoredFolder);
        // The file's date is recent but its signature doesn't match. Load therefore drops the last
        // successful check, and CheckStored must go to the service, which the test run cannot
        // reach.
        File.WriteAllLines(Path.Combine(StoredFolder, "license.txt"), new[]
        {
            "serial=AX-12345678-12345678",
            "last_ok=" + DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
            "expires=",
            "sig=0123456789abcdef0123456789abcdef",
        });
        try
        {
            Assert.Null(LorlavexLicenseService.Load()!.LastOkUtc);

            var status = LorlavexLicenseService.CheckStored();

            Assert.False(status.IsAllowed);
            Assert.StartsWith("Could not reach", status.Message);
        }
        finally
        {
            LorlavexLicenseService.Forget();
        }
    }

    [Fact]
    public void Language_IsReadBackFromItsFile_AndAnUnknownCodeFallsBackToAuto()
    {
        try
        {
            UiLang.Set("ar");
            // Resetting the private _code to auto forces Load to read the code back from
            // ui-lang.txt, instead of keeping the value Set left in memory.
            typeof(UiLang).GetField("_code", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, "auto");
            UiLang.Load();
            Assert.Equal("ar", UiLang.Code);
            Assert.True(UiLang.IsArabic);
            Assert.Equal("إضافة...", UiLang.T("btn.add"));

            // An unknown code is replaced by auto, both in memory and in the file.
            UiLang.Set("fr");
            Assert.Equal("auto", UiLang.Code);
            Assert.Equal("auto", File.ReadAllText(Path.Combine(StoredFolder, "ui-lang.txt")));
        }
        finally
        {
            UiLang.Set("auto");
        }
    }

    [Fact]
    public void Analyzer_ListsModelThenTheLayoutsInFileOrder_NothingForAMissingFile_ModelForAnUnreadableOne()
    {
        var folder = NewFolder();
        var (a, _) = SampleDrawings(folder);
        var damaged = Path.Combine(folder, "real.dwg");
        // The analyzer can't read a file with this short header, yet it still offers Model for it.
        // A missing file gives no sources at all.
        File.WriteAllBytes(damaged, new byte[] { 0x41, 0x43, 0x31, 0x30, 0x33, 0x32, 0, 0, 0x1F, 0x8B });

        Assert.Equal(new[] { "Model", "Sheet 1", "Sheet 2" }, DwgAnalyzerService.GetSourceNames(a));
        Assert.Empty(DwgAnalyzerService.GetSourceNames(Path.Combine(folder, "gone.dwg")));
        Assert.Equal(new[] { "Model" }, DwgAnalyzerService.GetSourceNames(damaged));
    }
}
