/*
 * Runs the duplicate engine against a small temporary folder, records every event it raises as a
 * line in a list, and compares that sequence with the expected one. The constructor builds the
 * files and points the current directory and HOME at the folder. Dispose restores both and deletes
 * the folder. A clean only acts on the result of an earlier scan, so the clean tests call
 * SearchCopyStart first and Record after it, leaving only clean events in the log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FileDuplicate;
using Xunit;

// One class, so that the tests, which each make their own folder the process's current directory,
// never run in parallel.
public class EngineTests : IDisposable
{
	/// <summary>
	/// A random name under the temp path gives each test a folder that does not exist yet.
	/// </summary>
	readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	/// <summary>
	/// Saved so Dispose can put the process back as it was for the next test.
	/// </summary>
	readonly string startFolder = Directory.GetCurrentDirectory();
	/// <summary>
	/// Restored in Dispose; if HOME was unset this is null, and setting null removes the variable
	/// again.
	/// </summary>
	readonly string home = Environment.GetEnvironmentVariable("HOME");
	readonly CFileDuplicate engine = new CFileDuplicate();
	readonly _IFileDuplicateEvents_EventProvider events;
	readonly List<string> log = new List<string>();

	// A file, two copies of it (one in a subfolder) and a different file; HOME points into the folder,
	// so the recycle bin is the test's own.
	public EngineTests()
	{
		Directory.CreateDirectory(Path.Combine(folder, "sub"));
		// The file writes below and every path in the assertions are relative to this folder.
		Directory.SetCurrentDirectory(folder);
		Environment.SetEnvironmentVariable("HOME", folder);
		File.WriteAllText("a.txt", "same");
		File.WriteAllText("b.txt", "same");
		File.WriteAllText("sub/c.txt", "same");
		File.WriteAllText("d.txt", "other");
		events = new _IFileDuplicateEvents_EventProvider(engine);
	}

	public void Dispose()
	{
		events.Dispose();
		Directory.SetCurrentDirectory(startFolder);
		Environment.SetEnvironmentVariable("HOME", home);
		Directory.Delete(folder, true);
	}

	void Record()
	{
		events.OnError += code => log.Add("OnError " + code);
		events.OnScanStart += () => log.Add("OnScanStart");
		events.OnScanItemChanged += index => log.Add("OnScanItemChanged " + index);
		events.OnScanFinish += isAbort => log.Add("OnScanFinish " + isAbort);
		events.OnCleanStart += () => log.Add("OnCleanStart");
		events.OnCleanFinish += isAbort => log.Add("OnCleanFinish " + isAbort);
		events.OnProgress += fileName => log.Add("OnProgress " + fileName);
	}

	[Fact]
	public void ScanReportsEachFileAndTheCopies()
	{
		Record();
		engine.SearchCopyStart();
		// Files are reported in this order, and an OnScanItemChanged follows b.txt and sub/c.txt,
		// the two files with the same content as a.txt, numbered 0 then 1.
		Assert.Equal(new[] { "OnScanStart", "OnProgress a.txt", "OnProgress b.txt", "OnScanItemChanged 0", "OnProgress d.txt",
			"OnProgress sub/c.txt", "OnScanItemChanged 1", "OnScanFinish False" }, log);
	}

	[Fact]
	public void AbortedScanFinishesAsAborted()
	{
		Record();
		// Added after Record, so the logging handler for a.txt runs before the abort, and the scan
		// stops before b.txt.
		events.OnProgress += fileName => engine.SearchCopyAbort();
		engine.SearchCopyStart();
		Assert.Equal(new[] { "OnScanStart", "OnProgress a.txt", "OnScanFinish True" }, log);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void CleanRemovesTheCopiesAndKeepsTheOriginals(bool isInRecycle)
	{
		engine.SearchCopyStart();
		Record();
		engine.CleaningStart(isInRecycle);
		Assert.Equal(new[] { "OnCleanStart", "OnProgress b.txt", "OnProgress sub/c.txt", "OnCleanFinish False" }, log);
		Assert.True(File.Exists("a.txt") && File.Exists("d.txt"));
		Assert.False(File.Exists("b.txt") || File.Exists("sub/c.txt"));
		// The recycle bin lies under HOME, which the constructor set to the test folder.
		string bin = Path.Combine(folder, ".local/share/Trash/files");
		Assert.Equal(isInRecycle, File.Exists(Path.Combine(bin, "b.txt")) && File.Exists(Path.Combine(bin, "c.txt")));
	}

	[Fact]
	public void AbortedCleanFinishesAsAbortedAndLeavesACopy()
	{
		engine.SearchCopyStart();
		Record();
		// Aborting on the first progress leaves sub/c.txt unprocessed.
		events.OnProgress += fileName => engine.CleaningAbort();
		engine.CleaningStart(false);
		Assert.Equal(new[] { "OnCleanStart", "OnProgress b.txt", "OnCleanFinish True" }, log);
		Assert.True(File.Exists("sub/c.txt"));
	}

	[Fact]
	public void CleanAfterClearParamsRemovesNothing()
	{
		engine.SearchCopyStart();
		engine.ClearParams();
		Record();
		engine.CleaningStart(false);
		Assert.Equal(new[] { "OnCleanStart", "OnCleanFinish False" }, log);
		Assert.True(File.Exists("b.txt") && File.Exists("sub/c.txt"));
	}

	[Fact]
	public void CopyThatIsGoneBeforeTheCleanBringsOnError()
	{
		engine.SearchCopyStart();
		File.Delete("b.txt");
		Record();
		engine.CleaningStart(false);
		// Only checks that the code appears somewhere in the log, not where.
		Assert.Contains("OnError 2", log);
	}

	[Fact]
	public void RemovedHandlerIsCalledNoMoreAndTheLastRemoveDisconnects()
	{
		_IFileDuplicateEvents_OnScanStartEventHandler first = () => log.Add("first"), second = () => log.Add("second");
		events.OnScanStart += first;
		events.OnScanStart += second;
		events.OnScanStart -= first;
		// Removing a delegate that was never added must leave second attached.
		events.OnScanStart -= () => log.Add("never added");
		engine.SearchCopyStart();
		Assert.Equal(new[] { "second" }, log);
		events.OnScanStart -= second;
		// Once every handler has been removed, a new one must still receive events.
		events.OnScanStart += first;
		engine.SearchCopyStart();
		Assert.Equal(new[] { "second", "first" }, log);
	}

	[Fact]
	public void NoHandlerIsCalledAfterDispose()
	{
		Record();
		events.Dispose();
		engine.SearchCopyStart();
		Assert.Empty(log);
	}
}
