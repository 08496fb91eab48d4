using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultisheetBuilder.Tests;

/// <summary>
/// Shared by the tests: a private folder for the plug-in's stored files (licence, language), drawings in the
/// stand-in's text format, access to the dialogs' private members, and a driver for modal windows.
/// </summary>
internal static class TestSupport
{
    public static readonly Assembly Plugin = typeof(GarroRen.Infrastructure.PluginEntry).Assembly;

    // LocalApplicationData under Mono follows XDG_DATA_HOME: the tests never touch the user's files.
    public static readonly string DataFolder = NewFolder();

    static TestSupport()
    {
        // Set before any test runs, so the plug-in's first read of its stored files already finds
        // the private folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
    }

    public static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "msb-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string Drawing(string folder, string fileName, params string[] records)
    {
        var path = Path.Combine(folder, fileName);
        File.WriteAllLines(path, records);
        return path;
    }

    /// <summary>a.dwg (Model 1000 x 500, layouts "Sheet 1" 420 x 297 and "Sheet 2") and b.dwg (Model 2000 x 1000 from 500,500).</summary>
    public static (string A, string B) SampleDrawings(string folder)
    {
        var a = Drawing(folder, "a.dwg",
            "# Model and two layouts",
            "layout Model", "line 0 0 1000 0", "line 0 0 1000 500",
            "layout Sheet 1", "line 0 0 420 0", "line 420 0 420 297", "line 0 297 0 0", "viewport 100 100 800 800 500 250 1",
            "layout Sheet 2", "line 0 0 10 10");
        var b = Drawing(folder, "b.dwg", "layout Model", "line 500 500 2500 1500");
        return (a, b);
    }

    public static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(target);
    }

    public static void Click(object target, string handler)
    {
        // The handler must be a private instance method taking a sender and EventArgs; it gets
        // null and EventArgs.Empty.
        target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(target, new object?[] { null, EventArgs.Empty });
    }

    public static IEnumerable<Control> AllControls(Control parent)
    {
        // Depth-first, each control before its children; the parent itself is not included.
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
    }

    /// <summary>
    /// Runs the action; each window it shows is handed to onWindow, which must close it. A failure inside closes
    /// the window and is thrown afterwards; a window left open after 60 s is closed, so that no test blocks.
    /// </summary>
    public static List<Form> WithWindows(Action action, Action<Form> onWindow)
    {
        var seen = new List<Form>();
        // Windows open before the action are never handed to onWindow.
        var before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
        var deadline = DateTime.UtcNow.AddSeconds(60);
        Exception? failure = null;
        using var timer = new Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            // Copied to a list first, because closing a form changes Application.OpenForms during
            // the loop.
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !before.Contains(f)).ToList())
            {
                // Checked before the seen test, so that a window already handed to onWindow is
                // still closed once the deadline passes.
                if (DateTime.UtcNow > deadline)
                {
                    failure ??= new TimeoutException(form.GetType().Name + " was left open.");
                    form.Close();
                }
                // Ticks repeat every 50 ms; each window is handed to onWindow only once.
                if (seen.Contains(form)) continue;
                seen.Add(form);
                // Posted, not called here: a window that onWindow opens must still get this timer's ticks.
                form.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        onWindow(form);
                    }
                    catch (Exception ex)
                    {
                        // Only the first failure is kept.
                        failure ??= ex;
                        form.Close();
                    }
                }));
            }
        };
        timer.Start();
        // Ticks arrive only while a message loop runs, so the action must open its window modally,
        // as ShowDialog does, for onWindow ever to be called.
        action();
        timer.Stop();
        // Rethrown with its original stack trace.
        if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        return seen;
    }

    /// <summary>What the action writes on the host's command line.</summary>
    public static string CommandLine(Action action)
    {
        var previous = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(previous);
        }
        return output.ToString();
    }
}
