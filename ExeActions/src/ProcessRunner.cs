/*
 * Runs one ExeAction's program in the background for a WPF dialog and gathers its console output.
 * StartCommand calls Run, which queues ExeStart on the thread pool. Process events then append
 * stdout and stderr lines to a locked buffer and, on exit, mark the run complete. After
 * completion, Run no longer starts the program and instead raises the finished handlers. _process
 * is shared between the pool thread and the UI thread's CanExecute checks. The dispatcher is used
 * to make WPF re-query those checks.
 */
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ExeActions;

internal sealed class ProcessRunner : INotifyPropertyChanged
{
	private ExeAction _exeAction;

	/// <summary>
	/// Set only by Process_Exited and never reset here; it switches ButtonText to the repeat text
	/// and makes Run notify subscribers.
	/// </summary>
	private bool _isComplete;

	private Dispatcher _dispatcher;

	private Process _process;

	private RelayCommand _startCommand;

	private RelayCommand _cancelCommand;

	/// <summary>
	/// Serves as its own lock, because process event threads append while Output is read elsewhere.
	/// </summary>
	private readonly StringBuilder _output = new StringBuilder();

	/// <summary>
	/// Set by Run before queueing and cleared in ExeStart's finally block, whether the start
	/// succeeded or failed.
	/// </summary>
	private volatile bool _starting;

	/// <summary>
	/// Changed only through the compare-exchange loops in AddFinishedHandler and
	/// RemoveFinishedHandler.
	/// </summary>
	private EventHandler _startCompleteEvent;

	public RelayCommand StartCommand
	{
		get
		{
			return _startCommand;
		}
		private set
		{
			_startCommand = value;
		}
	}

	public RelayCommand CancelCommand
	{
		get
		{
			return _cancelCommand;
		}
		private set
		{
			_cancelCommand = value;
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	private void OnPropertyChanged(string propertyname)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
	}

	public string Output { get { lock (_output) { return _output.ToString(); } } }

	public string ButtonText
	{
		get
		{
			if (!_isComplete)
			{
				return MelnoTec.DMS.ClientPlugin.ExeActions.tr.ExeActions_Run;
			}
			return MelnoTec.DMS.ClientPlugin.ExeActions.tr.ExeActions_Repeat;
		}
	}

	public ProcessRunner(ExeAction action, Dispatcher dispatcher)
	{
		_dispatcher = dispatcher;
		_exeAction = action;
		StartCommand = new RelayCommand(delegate
		{
			Run();
		}, CanExecuteStart);
		CancelCommand = new RelayCommand(ExeCancel, CanExecuteCancel);
	}

	private void AddOutput(string pOut)
	{
		lock (_output)
		{
			_output.AppendLine(pOut);
		}
		// Raised after the lock is released, on the thread that appended the line.
		OnPropertyChanged("Output");
	}

	private void ExeCancel(object parameter)
	{
		try
		{
			// Does nothing if the program was never started; any failure from Kill is shown in an
			// error box instead of propagating.
			_process?.Kill();
		}
		catch (Exception ex)
		{
			Message.ErrorBox(null, MelnoTec.Common.tr._("Fehler beim Beenden der Exe: {0}", ex.Unwrap().Message), MelnoTec.Common.tr._("Fehler"));
		}
	}

	/// <summary>
	/// Lock-free add: if another thread replaced the delegate between the read and the exchange,
	/// CompareExchange returns that newer value and the loop combines again.
	/// </summary>
	public void AddFinishedHandler(EventHandler handler)
	{
		EventHandler eventHandler = _startCompleteEvent;
		EventHandler comparand;
		do
		{
			comparand = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(comparand, handler);
			eventHandler = Interlocked.CompareExchange(ref _startCompleteEvent, value, comparand);
		}
		while ((object)eventHandler != comparand);
	}

	public void RemoveFinishedHandler(EventHandler handler)
	{
		EventHandler eventHandler = _startCompleteEvent;
		EventHandler comparand;
		do
		{
			comparand = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(comparand, handler);
			eventHandler = Interlocked.CompareExchange(ref _startCompleteEvent, value, comparand);
		}
		while ((object)eventHandler != comparand);
	}

	private void Run()
	{
		// Once complete, "Repeat" notifies subscribers and does not start the program a second
		// time here: the dialog closes with true and ConnectionAddon.ShowActDlg opens a new one.
		if (_isComplete)
		{
			_startCompleteEvent?.Invoke(this, EventArgs.Empty);
			return;
		}
		// CanExecuteStart only looks at _process, which is assigned later on the pool thread, so
		// _starting stops a second queue in that gap.
		if (!_starting && StartCommand.CanExecute(null))
		{
			_starting = true;
			ThreadPool.QueueUserWorkItem(new WaitCallback(ExeStart));
		}
	}

	private bool IsRunning()
	{
		if (_process == null)
		{
			return false;
		}
		try
		{
			// Either exception, from a missing id or a process id that cannot be read, counts as
			// not running.
			Process.GetProcessById(_process.Id);
		}
		catch (InvalidOperationException)
		{
			return false;
		}
		catch (ArgumentException)
		{
			return false;
		}
		return true;
	}

	private bool CanExecuteStart(object parameter)
	{
		if (_process == null)
		{
			return true;
		}
		return !IsRunning();
	}

	private bool CanExecuteCancel(object parameter)
	{
		if (_process == null)
		{
			return false;
		}
		return IsRunning();
	}

	private void Process_Exited(object sender, EventArgs e)
	{
		// Runs on a non-UI thread; invalidating through the dispatcher makes WPF re-evaluate both
		// commands so Cancel disables.
		string text = "Exe beendet.\r\n";
		if (sender is Process process)
		{
			text = text + "Exit Code = " + process.ExitCode.ToString() + "\r\n";
		}
		AddOutput(text);
		_isComplete = true;
		OnPropertyChanged("ButtonText");
		_dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
	}

	private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
	{
		// Serves both stdout and stderr; the null Data sent at end of stream appends an empty
		// line.
		AddOutput(e.Data);
	}

	private void ExeStart(object state)
	{
		try
		{
			ProcessStartInfo processStartInfo = new ProcessStartInfo(_exeAction.Path);
			// Shell execution must be off for redirection; the working directory becomes the
			// executable's folder.
			processStartInfo.UseShellExecute = false;
			processStartInfo.Arguments = _exeAction.CommandLineArguments ?? string.Empty;
			processStartInfo.WorkingDirectory = new FileInfo(_exeAction.Path).Directory.FullName;
			processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			processStartInfo.RedirectStandardInput = false;
			processStartInfo.RedirectStandardOutput = true;
			processStartInfo.RedirectStandardError = true;
			processStartInfo.ErrorDialog = false;
			processStartInfo.CreateNoWindow = true;
			// Console programs write in the OEM code page; only stdout gets this encoding, while
			// stderr keeps the default.
			processStartInfo.StandardOutputEncoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
			_process = new Process();
			// Without this, Exited is not raised and the run never completes.
			_process.EnableRaisingEvents = true;
			_process.StartInfo = processStartInfo;
			_process.ErrorDataReceived += new DataReceivedEventHandler(Process_OutputDataReceived);
			_process.OutputDataReceived += new DataReceivedEventHandler(Process_OutputDataReceived);
			_process.Exited += new EventHandler(Process_Exited);
			if (!_process.Start())
			{
				// A false return becomes an exception carrying the path, reported by the same
				// error box.
				throw new Exception(_exeAction.Path);
			}
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
			// Lets the UI enable Cancel now that _process is running.
			_dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
		}
		catch (Exception ex)
		{
			Message.ErrorBox(null, MelnoTec.Common.tr._("Fehler beim Starten der Exe: {0}", ex.Unwrap().Message), MelnoTec.Common.tr._("Fehler"));
		}
		finally
		{
			_starting = false;
		}
	}
}
