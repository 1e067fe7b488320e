using System;
using FileDuplicate;

// Scans the folder it is run in for copies and prints every event; with "clean" or "recycle" it then
// deletes the copies or moves them into the recycle bin.
class Program
{
	static void Main(string[] args)
	{
		CFileDuplicate engine = new CFileDuplicate();
		var events = new _IFileDuplicateEvents_EventProvider(engine);
		events.OnError += code => Console.WriteLine("OnError " + code);
		events.OnScanStart += () => Console.WriteLine("OnScanStart");
		events.OnScanItemChanged += index => Console.WriteLine("OnScanItemChanged " + index);
		events.OnScanFinish += isAbort => Console.WriteLine("OnScanFinish " + isAbort);
		events.OnCleanStart += () => Console.WriteLine("OnCleanStart");
		events.OnCleanFinish += isAbort => Console.WriteLine("OnCleanFinish " + isAbort);
		events.OnProgress += fileName => Console.WriteLine("OnProgress " + fileName);
		engine.SearchCopyStart();
		if (args.Length > 0 && (args[0] == "clean" || args[0] == "recycle"))
			engine.CleaningStart(args[0] == "recycle");
		events.Dispose();
	}
}
