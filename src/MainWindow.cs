/*
 * Hosts the ribbon editor window: the constructor registers syntax highlighting, checks that
 * Python and a license are present, lists tutorials, offers to end stray Python processes, starts
 * an interactive Python console and opens session and command-line files. Each open file is a
 * TabItem in tabDocking whose Content is a UserDocument keyed by ContentId (its full path), and
 * most ribbon handlers act on the selected one through GetActiveUserDocument, usually by inserting
 * @tag@ markup. Preview, compile and pip runs go through run_async_prog, which ties each
 * ProcessAsync to the shared clock, IsBusy flag and compilerBuffer. code_upgrade rewrites
 * .pro/.oed files into .xmu markup.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml;

namespace LorraRex {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow {

		/// <summary>
		/// Bound from XAML through DataContext = this; set from the active document's problem type
		/// on tab change, on F4 and when the document raises PropertyProblemType.
		/// </summary>
		private static readonly DependencyProperty ActiveTypeProperty = DependencyProperty.Register("ActiveType", typeof(ProblemType), typeof(MainWindow), new PropertyMetadata(null));
		/// <summary>
		/// Set by InitializeAsync; decides whether previews go to webView or to webBrowser.
		/// </summary>
		private bool UseEdge = false;

		public ProblemType ActiveType {
			get { return (ProblemType)GetValue(ActiveTypeProperty); }
			private set { SetValue(ActiveTypeProperty, value); }
		}

		/// <summary>
		/// True from run_async_prog until that process's Exit handler clears it through the
		/// dispatcher.
		/// </summary>
		private static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(MainWindow),
			new PropertyMetadata(false));

		public bool IsBusy {
			get { return (bool)GetValue(IsBusyProperty); }
			private set { SetValue(IsBusyProperty, value); }
		}

		/// <summary>
		/// Default "00:00"; each clock tick rewrites it as minutes:seconds of the running job.
		/// </summary>
		private static readonly DependencyProperty ElapsedTextProperty = DependencyProperty.Register("ElapsedText", typeof(string), typeof(MainWindow),
			new PropertyMetadata("00:00"));

		public string ElapsedText {
			get { return (string)GetValue(ElapsedTextProperty); }
			private set { SetValue(ElapsedTextProperty, value); }
		}

		/// <summary>
		/// Set by install_matlab; when set, the Closing handler also shuts down the whole
		/// application.
		/// </summary>
		private bool kill = false;
		/// <summary>
		/// async void and not awaited by the constructor, so the preview host is decided after
		/// construction continues. Any exception from creating the WebView2 core falls back to
		/// webBrowser, and then tbLink is shown as well.
		/// </summary>
		private async void InitializeAsync() {
			try {
				await webView.EnsureCoreWebView2Async(null);
				UseEdge = true;
			}
			catch { UseEdge = false; }
			// Records which preview host is in use in the crash report.
			CrashReport.Instance.Edge = UseEdge;
			webView.Visibility = UseEdge? Visibility.Visible : Visibility.Collapsed;
			webBrowser.Visibility = UseEdge ? Visibility.Collapsed : Visibility.Visible;
			tbLink.Visibility = UseEdge ? Visibility.Collapsed : Visibility.Visible;
		}

		/// <summary>
		/// Shared counter handed to each NewFile dialog and post-incremented, so every new-file
		/// dialog in the process gets a different number, starting at 1.
		/// </summary>
		public static uint ids = 1;
		/// <summary>
		/// Constructor for the zalsadex:Edit window
		/// </summary>
		public MainWindow() {
			Icon = App.GetIcon();

			// The definition is registered by name with no file extensions, so editors have to
			// select "ZALSADEX" explicitly; it is done before any document is created.
			using (var s = GetType().Assembly.GetManifestResourceStream("calraLio.Resources.zalsadex.xshd")) {
				using (var reader = new XmlTextReader(s)) {
					HighlightingManager.Instance.RegisterHighlighting("ZALSADEX", new string[] { }, HighlightingLoader.Load(reader,
                        HighlightingManager.Instance));
				}
			}

			// Set before InitializeComponent so XAML bindings to ActiveType, IsBusy and
			// ElapsedText resolve against this window.
			DataContext = this;
			InitializeComponent();
			IsBusy = false;

			// Null when no Python folder is known; otherwise the folder plus python.exe, which
			// must exist or the window closes.
			var pathPython = Python.GetPythonPath() == null ? null : System.IO.Path.Combine(Python.GetPythonPath(), "python.exe");
			if (pathPython == null || !File.Exists(pathPython)) {
				MessageBox.Show("Could not locate Python!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				// Close plus return ends the constructor early, so none of the later setup or
				// handlers are attached.
				Close();
				return;
			}

			// Tri-state result: null means the configuration was not found (close), false shows
			// the License dialog and continues only if it returns true, true continues directly.
			var licenseStatus = License.CheckLicense();
			if (licenseStatus == null) {
				MessageBox.Show("Could not locate calraLio configuration!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				Close();
				return;
			}
			if (licenseStatus == false) {
				if (new License().ShowDialog() != true) {
					Close();
					return;
				}
			}

			// Fire-and-forget; the constructor carries on while WebView2 initialises.
			InitializeAsync();

			ribbon.ApplicationMenu.SmallImageSource = App.GetIcon();

			String path = "";

			// Walks upward from the application folder until a "tutorials" subfolder is found; the
			// loop stops once di has no parent, so the drive root itself is never checked.
			// Example: from C:\a\b it tests C:\a\b\tutorials, then C:\a\tutorials, then stops.
			for (DirectoryInfo di = new DirectoryInfo(App.GetFolder()); String.IsNullOrEmpty(path) && di.Parent != null; di=di.Parent) {
				if (String.IsNullOrEmpty(path) && Directory.Exists(di.FullName + "\\tutorials")) {
					path = di.FullName + "\\tutorials";
				}
			}

            // If nothing was found path is empty, Directory.Exists returns false and the gallery
            // stays empty.
            if (Directory.Exists(path)) {
				foreach (FileInfo f in new DirectoryInfo(path).GetFiles()) {
					if (f.Extension.ToLower() == ".xmu") {
						// Content shows the name without its last extension; Tag carries the
						// FileInfo that Tutorial_Selected opens.
						var item = new RibbonGalleryItem() { Content = f.Name.Substring(0, f.Name.LastIndexOf('.')), Tag = f };
						tutorialPanel.Items.Add(item);
						item.Selected += Tutorial_Selected;
					}
				}
			}

			// Repeats a full process scan until no python process has pathPython among its loaded
			// modules. A successful Kill breaks out of both loops and rescans, while declining or
			// a failed Kill closes the window. Exceptions while inspecting any one process, such
			// as unreadable Modules, are swallowed and that process is skipped.
			bool doRetry = true;
			while (doRetry) { //Process exists?
				doRetry = false;
				foreach (var proc in Process.GetProcesses()) {
					try {
						if (proc.ProcessName == "python") {
							foreach (ProcessModule mo in proc.Modules) {
								if (mo.FileName == pathPython) {
									doRetry = true;
									if (MessageBox.Show("There is still a process (" + proc.Id + ") of calraLio running in the background. End the process before you start the program. Should the process be terminated now?",
												"Process error", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes) {
										try {
											proc.Kill();
											break;
										}
										catch {
											MessageBox.Show("The process could not be finished! Stop the process before using the program.", "Process error",
												MessageBoxButton.OK, MessageBoxImage.Error);
											Close();
											return;
										}
									}
									else {
										Close();
										return;
									}
								}
							}
						}
					}
					catch { }
					if (doRetry) break;
				}
			}

			// MatlabTest output is kept as the Matlab status; it is set to null when
			// "ModuleNotFoundError" is found in it (IndexOf greater than zero), and null is later
			// treated as not installed.
			CrashReport.Instance.VersionPython = Python.GetVersion();
			CrashReport.Instance.Matlab = Python.MatlabTest();
			if (CrashReport.Instance.Matlab.IndexOf("ModuleNotFoundError") > 0) CrashReport.Instance.Matlab = null;

            // Looked up by reflection with throwOnError false, so when that type does not exist
            // Git simply stays unset.
            Type type = Type.GetType("LorraRex.BuildInfo", false);
            if (type != null) {
				object obj = Activator.CreateInstance(type);
				CrashReport.Instance.Git = type.GetProperty("Git").GetValue(obj) as string;
			}

			// Starts python -i inside the console control with the Python folder as working
			// directory; the Closing handler sends exit() before stopping it.
			ProcessStartInfo p = new ProcessStartInfo(pathPython, "-i");
			p.WorkingDirectory = Python.GetPythonPath();
			consoleControl.StartProcess(p);

			// Process output reaches compilerContent only here and in the Exit handler: each tick
			// appends what compilerBuffer.Pop returns, then moves the caret to the end and scrolls
			// so the newest output stays visible.
			clock.Tick += (timeSpan) => {
				ElapsedText = timeSpan.ToString(@"mm\:ss");
				compilerContent.Text += compilerBuffer.Pop();
				compilerContent.SelectionLength = 0;
				compilerContent.SelectionStart = compilerContent.Text.Length;
				compilerContent.ScrollToEnd();
			};

			// Sizes the panes to a third of the window with minimums: a 1200 px wide window gives
			// a 400 px preview, a 600 px one gets the 300 px floor. Session files go through
			// addLayoutDocument, which ignores paths already open.
			Loaded += (x, y) => {
				previewPanel.Width = new GridLength(Math.Max(ActualWidth / 3, 300), GridUnitType.Pixel);
				logsPane.Height = new GridLength(Math.Max(ActualHeight / 3, 150), GridUnitType.Pixel);

				if (GlobalOptions.Instance.AppOptions.SaveSession) {
					foreach (var f in GlobalOptions.Instance.Session) {
						addLayoutDocument(new FileInfo(f));
					}
				}
				
				// Both hosts get the same start page because which one is visible is only known
				// after InitializeAsync finishes.
				webView.Source = new Uri("https://editor-home.example/news_en.html#free");
                webBrowser.Source = new Uri("https://editor-home.example/news_en.html#free");
			};

			// Collects every tab's ContentId in tab order for the session and offers to save each
			// unsaved document; Title is shown without its last character. Nothing here cancels
			// the close.
			Closing += (object sender, System.ComponentModel.CancelEventArgs e) => {
				consoleControl.ProcessInterface.WriteInput("exit()\n");
				consoleControl.StopProcess();

				var session = new List<String>();
				for (int i = 0; i < tabDocking.Items.Count; i++) {
					var doc = (UserDocument)((TabItem)tabDocking.Items[i]).Content;
					session.Add(doc.ContentId);

					if (doc.Unsaved) {
						if (MessageBox.Show("Should document '" + doc.Title.Substring(0, doc.Title.Length - 1) + "' be saved before closing?", "Save before closing?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
							doc.Save(false);
						}
					}
				}

				// The session list is written only when session saving is enabled, so turning it
				// off leaves the previously stored list untouched.
				if (GlobalOptions.Instance.AppOptions.SaveSession) {
					GlobalOptions.Instance.Session = session.ToArray();
				}

				if (matlabDaemon != null)
					matlabDaemon.StopDaemon();

				if (execute != null)
					execute.Stop();
				clock.Stop();

				// Only after install_matlab has run does closing this window shut down the whole
				// application.
				if (kill) {
					Application.Current.Shutdown();
				}
			};

			// Null until the user has been asked, so a single question covers all old-format
			// arguments. If declined, the .pro/.oed file is not opened at all, because only .xmu
			// files are passed to addLayoutDocument. The executable's own path is among the
			// arguments and is skipped by the same extension test.
			bool? useOldCode = null;
			foreach (string arg in Environment.GetCommandLineArgs()) {
				FileInfo f = new FileInfo(arg);
				if (f.Exists) {
					if (f.Extension == ".pro" || f.Extension == ".oed") {
						if (!useOldCode.HasValue) useOldCode = MessageBox.Show("Your file seems to have been created with an old program version of calraLio. Do you want to convert the code now?", "Upgrade",
							MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
						if (useOldCode == true) f = new FileInfo(code_upgrade(f.FullName));
					}
					if (f.Extension == ".xmu") {
						 addLayoutDocument(f);
					}
				}
			}

			ribbonAboutGroup.Items.Add(App.CreateVersionBox(CrashReport.Instance.VersionZalsadex, CrashReport.Instance.VersionPython, CrashReport.Instance.Git));

			KeyUp += MainWindow_KeyUp;

			// Every two seconds refreshes the code foldings of the selected document only; nothing
			// happens while no tab is open.
			var timerFoldings = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(2.0) };
            timerFoldings.Tick += (a, b) => {
                var doc = GetActiveUserDocument();
				if (doc != null) doc.UpdateFoldings();
            };
            timerFoldings.Start();
		}

		/// <summary>
		/// Ctrl+S saves the selected document; without a selected tab the key is ignored.
		/// </summary>
		private void MainWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
			if (tabDocking.SelectedIndex < 0) return;

			if (e.Key == System.Windows.Input.Key.S) {
				if (e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.LeftCtrl)
					|| e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.RightCtrl)) {

					((UserDocument)((TabItem)tabDocking.SelectedItem).Content).Save(false);
				}
			}
		}

		/// <summary>
		/// Resetting IsSelected lets the same tutorial be picked again later, since Selected fires
		/// only when selection changes.
		/// </summary>
		private void Tutorial_Selected(object sender, RoutedEventArgs e) {
			var f = (FileInfo)((RibbonGalleryItem)sender).Tag;
			((RibbonGalleryItem)sender).IsSelected = false;
			addLayoutDocument(f);
		}
		
		/// <summary>
		/// Sets kill at once, so any use of this method makes closing the window end the
		/// application. Without a release it takes the last entry from GetMatlabInstallations; with
		/// none found it returns the current status without running setup. Setup exceptions are
		/// swallowed and the result is decided by re-running MatlabTest.
		/// </summary>
		private bool install_matlab(MatlabVersion release = null) {
			kill = true;
			try {
				if (release == null) {
					var matlabReleases = MatlabVersion.GetMatlabInstallations(CrashReport.Instance.VersionPython, CrashReport.Instance.Matlab);
					if (matlabReleases.Count > 0) release = matlabReleases[matlabReleases.Count - 1];
					if (release == null) return CrashReport.Instance.Matlab != null;
				}
				
				Python.MatlabSetup(release.Path + "\\extern\\engines\\python", GlobalOptions.Instance.Temp);
			}catch { }

			CrashReport.Instance.Matlab = Python.MatlabTest();
			if (CrashReport.Instance.Matlab.IndexOf("ModuleNotFoundError") > 0) CrashReport.Instance.Matlab = null;
			
			return CrashReport.Instance.Matlab != null;
		}

		/// <summary>
		/// Most recently started job; Cancel and Closing stop it.
		/// </summary>
		private ProcessAsync execute = null;
		/// <summary>
		/// Created lazily by compile or preview when the daemon option is on.
		/// </summary>
		private MatlabDaemon matlabDaemon = null;
		/// <summary>
		/// Handlers are attached before proc.Start so no output or exit is missed. Output lines,
		/// error or not, are only appended to compilerBuffer; the clock tick moves them to the
		/// screen. On exit the clock stops, the rest of the buffer is flushed, IsBusy is cleared at
		/// Background priority, and preview or compile results fill the log and preview panes.
		/// </summary>
		private void run_async_prog(ProcessAsync proc) {
			execute = proc;
			if (proc.HasOutput) {
				dockCompiler.IsSelected = true;
				compilerContent.Text = "";

				proc.DataReceived += (string data, bool isError) => {
					compilerBuffer.Append(data + "\n");
				};
			}

			proc.Exit += (int exitCode) => {
				clock.Stop();
				
				compilerContent.Text += compilerBuffer.Pop();
				compilerContent.SelectionLength = 0;
				compilerContent.SelectionStart = compilerContent.Text.Length;
				compilerContent.ScrollToEnd();

				Application.Current.Dispatcher.BeginInvoke(
					DispatcherPriority.Background,
					new Action(() => {
						IsBusy = false;
					})
				);

				if (proc.GetType() == typeof(ZalsadexPreview) || proc.GetType() == typeof(ZalsadexCompile)) {
					if (proc.GetType() == typeof(ZalsadexPreview)) {
						string file = ((ZalsadexPreview)proc).GetHtmlFile();
						// Defaults blank the preview and clear the link when the job produced no
						// HTML file, so an old preview is not left showing.
						string content = "<html></html>";
						hyperPreview.NavigateUri = null;

						if (File.Exists(file)) {
							content = File.ReadAllText(file);
							hyperPreview.NavigateUri = new Uri(file);
						}

						logContent.Text = ((ZalsadexPreview)proc).GetLog();

						try {
							if (UseEdge) webView.NavigateToString(content);
							else webBrowser.NavigateToString(content);
						}
						catch { logContent.Text += "\nPreview exception!\n"; }
					}
					if (proc.GetType() == typeof(ZalsadexCompile))
						logContent.Text = ((ZalsadexCompile)proc).GetLog();

					logContent.SelectionLength = 0;
					logContent.SelectionStart = logContent.Text.Length;
					logContent.ScrollToEnd();
				}
			};
			clock.Start();
			IsBusy = true;
			proc.Start();
		}
		
		/// <summary>
		/// Returns the existing tab when a tab with the same full path is open, so a file is never
		/// opened twice. A requirements.txt beside the file starts a pip job on every new open.
		/// Header and Tag are bound to the document's Title and ContentId.
		/// </summary>
		private TabItem addLayoutDocument(FileInfo of) {
			for (int i = 0; i < tabDocking.Items.Count; i++) {
				if (((UserDocument)((TabItem)tabDocking.Items[i]).Content).ContentId == of.FullName) {
					tabDocking.SelectedIndex = i;
					return (TabItem)tabDocking.Items[i];
				}
			}

			string requirementsFile = System.IO.Path.Combine(of.Directory.FullName, "requirements.txt");
			if (System.IO.File.Exists(requirementsFile)) run_async_prog(new PipProcess(requirementsFile));

			TabItem doc = new TabItem();

			UserDocument ud = null;
			ud = new UserDocument(of);

			doc.Content = ud;

			var binding1 = new System.Windows.Data.Binding("Title");
			binding1.Source = ud;
			BindingOperations.SetBinding(doc, TabItem.HeaderProperty, binding1);

			var binding2 = new System.Windows.Data.Binding("ContentId");
			binding2.Source = ud;
			BindingOperations.SetBinding(doc, TabItem.TagProperty, binding2);

			tabDocking.Items.Add(doc);
			tabDocking.SelectedIndex = tabDocking.Items.Count - 1;
			// All tabs are renamed titem0, titem1 and so on in position order;
			// tabItemBtnDelete_Click finds tabs by these names.
			for (int i = 0; i < tabDocking.Items.Count; i++) ((TabItem)tabDocking.Items[i]).Name = "titem" + i;

			// Focusing an editor selects its tab, so GetActiveUserDocument always points at the
			// document being edited.
			ud.GotFocus += (object sender, RoutedEventArgs e) => {
				tabDocking.SelectedItem = doc;
			};

            // Mirrors document properties back into the ribbon controls; the ribbon change
            // handlers write them into the document, so both stay in sync.
            ud.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) => {
				if (e.PropertyName == "PropertyMatlab") {
					ribbonCheckboxMatlab.IsChecked = ud.PropertyMatlab == true;
				}
				if (e.PropertyName == "PropertyLanguage") {
					ribbonGalleryLanguage.SelectedValue = ud.PropertyLanguageString;
				}
				if (e.PropertyName == "PropertyRoundedNote") {
					ribbonCheckboxRoundedNote.IsChecked = ud.PropertyRoundedNote == true;
				}
				if (e.PropertyName == "PropertyProblemType") {
					ActiveType = ud.PropertyProblemType;
				}
				if (e.PropertyName == "PropertyShuffleTasks") {
					ribbonCheckboxShuffleTasks.IsChecked = ud.PropertyShuffleTasks == true;
				}
			};

			// Lets the document request a compile, which then runs the same checks and dialogs as
			// the ribbon button.
			ud.Compile += () => {
				ribbonCompile_Click(null, null);
			};

			return doc;
		}

		/// <summary>
		/// The split button's drop-down item "Save As" raises this same click; it is recognised by
		/// its header text and routed to Save As.
		/// </summary>
		private void ribbonSave_Click(object sender, RoutedEventArgs e) {
			if (sender.GetType() == typeof(RibbonSplitButton) && e.Source.GetType() == typeof(RibbonMenuItem) && ((RibbonMenuItem)e.Source).Header as string == "Save As") {
				ribbonSaveAs_Click(null, null);
				return;
			}

			var doc = GetActiveUserDocument();
			if (doc == null) return;
			doc.Save(false);
		}

		private void ribbonUndo_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;
			doc.Undo();
		}

		private void ribbonRedo_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;
			doc.Redo();
		}

		/// <summary>
		/// Each dialog gets the next ids value. A new drag-drop document immediately opens the
		/// drag-drop dialog on the newly selected tab.
		/// </summary>
		private void ribbonNew_Click(object sender, RoutedEventArgs e) {
			var newFileDialog = new NewFile(ids++);
			if (newFileDialog.ShowDialog() == true) {
				var newFile = newFileDialog.Result;
				if (newFile != null) {
					addLayoutDocument(newFile);

					var doc = GetActiveUserDocument();
					if (doc != null && doc.PropertyProblemType == ProblemType.DragDrop) {
						ribbonDragDrop_Click(null, null);
					}
				}
			}
		}

		private void ribbonOpen_Click(object sender, RoutedEventArgs e) {
			Microsoft.Win32.OpenFileDialog OpenFileDialog = new Microsoft.Win32.OpenFileDialog {
				CheckFileExists = true,
				CheckPathExists = true,
				DefaultExt = ".xmu",
				Filter = "calraLio files|*.xmu;*.pro;*.oed",
				FilterIndex = 1,
				Multiselect = true,
				Title = "Open calraLio files",
				ValidateNames = true
			};

			if (OpenFileDialog.ShowDialog() == true) {
				bool? useOldCode = null;

				// Anything not ending in .xmu counts as old format; the conversion question is
				// asked once per open, and when declined the file is opened unchanged.
				if (OpenFileDialog.FileNames != null) foreach (var file in OpenFileDialog.FileNames) {
					if (File.Exists(file)) {
						if (!file.ToLower().EndsWith(".xmu")) {
							if (!useOldCode.HasValue) useOldCode = MessageBox.Show("Your file seems to have been created with an old program version of ZALSADEX. Do you want to convert the code now?", "Upgrade", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
							if (useOldCode == true) {
								addLayoutDocument(new FileInfo(code_upgrade(file)));
								continue;
							}
						}
						addLayoutDocument(new FileInfo(file));
					}
				}
			}
		}

		private void ribbonSaveAs_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;
			
			doc.Save(true);
		}

		/// <summary>
		/// Moves the original to fl + ".bak", reads it from there and writes the converted text to
		/// a .xmu file of the same base name. Example: exam.pro becomes exam.pro.bak plus a new
		/// exam.xmu. If the move or read throws, an error is shown and fl is returned.
		/// </summary>
		private string code_upgrade(string fl) {
			String fileOld = fl;
			string text;
			try {
				fileOld = fl + ".bak";
				File.Move(fl, fileOld);
				text = File.ReadAllText(fileOld);
			}
			catch (Exception ex) {
				MessageBox.Show("Could not convert file " + fl + "!\n" + ex.Message, "Upgrade", MessageBoxButton.OK, MessageBoxImage.Error);
				return fl;
			}

			// Replaces everything after the last dot, so "a.b.pro" becomes "a.b.xmu".
			String newFile = fl.Substring(0, fl.LastIndexOf('.')) + ".xmu";

			// Both arrays hold 23 entries paired by index, e.g. "\begin{italics}" becomes "@it@"
			// and "\end{italics}" becomes "@;it@"; keep them the same length and order.
			String[] oldCommands = { @"\linebreak", @"\parbreak", @"\hrulefill", @"\begin{emphasize}", @"\end{emphasize}",
			@"\begin{italics}", @"\end{italics}", @"\begin{underline}", @"\end{underline}", @"\begin{footnotesize}",
			@"\end{footnotesize}", @"\begin{lstlisting}", @"\end{lstlisting}", @"\begin{alignleft}", @"\end{alignleft}",
			@"\begin{aligncenter}", @"\end{aligncenter}", @"\begin{alignright}", @"\end{alignright}", @"\begin{enumerate}",
			@"\end{enumerate}", @"\begin{itemize}", @"\end{itemize}" };
			String[] newTags = { @"@lb;@", @"@pb;@", @"@hr;@", @"@em@", @"@;em@", @"@it@", @"@;it@", @"@uline@", @"@;uline@",
				@"@small@", @"@;small@", @"@lstlisting@", @"@;lstlisting@", @"@left@", @"@;left@", @"@center@", @"@;center@",
				@"@right@", @"@;right@", @"@enumerate@", @"@;enumerate@", @"@itemize@", @"@;itemize@" };
			for (int j = 0; j < oldCommands.Length; j++) text = text.Replace(oldCommands[j], newTags[j]);

			foreach (var o in new String[] { "matplot", "table", "label", "image", "background", "drag", "drop", "group", "left", "top", "content", "importTF",
				"properties", "german", "english", "problemtype", "problem", "exam", "preamble", "config", "intro", "matlabfuncans", "points", "init", "initcondition",
				"arguments", "solution", "matlab", "answer", "title", "problempath", "instances", "filename", "foldername", "problems", "comment", "name", "assert" }) {
				// Rewrites old closing tags into the ";" form, e.g. "@endtitle@" becomes
				// "@;title@"; the trailing "@" keeps "problem" from matching inside "problemtype".
				text = text.Replace("@end" + o + "@", "@;" + o + "@");
			}

			// Only numbered task tags 0 to 99 are rewritten, e.g. "@endtask7@" becomes "@;task7@".
			for (int i = 0; i < 100; i++) {
				text = text.Replace("@endtask" + i + "@", "@;task" + i + "@");
			}
			
			// Gathers every position of the four list tags and sorts them, giving opening and
			// closing tags in document order for the nesting pass.
			int j1 = 0;
			const String open = "@", close = "@";
			List<KeyValuePair<int, String>> list = new List<KeyValuePair<int, String>>();
			foreach (var o in new String[] { "@enumerate@", "@itemize@", "@;enumerate@", "@;itemize@" }) {
				j1 = text.IndexOf(o);
				while (j1 >= 0) {
					list.Add(new KeyValuePair<int, String>(j1, o));
					j1 = text.IndexOf(o, j1 + o.Length);
				}
			}

			if (list.Count > 0) {
				list.Sort((a, b) => a.Key.CompareTo(b.Key));

				// Builds the nesting tree with a stack whose root covers the whole text. An
				// opening pushes an item with its type (tag without the @ signs), start and a
				// number from 1. A closing pops the latest opening of whatever type and cuts its
				// slice up to the end of the closing tag. Example: "@itemize@" at 10 and
				// "@;itemize@" at 40 give length 40+3+7-10 = 40, ending just after the
				// 10-character closing tag.
				Stack<xlistitem> stack = new Stack<xlistitem>();
				stack.Push(new xlistitem { sublists = new List<xlistitem>(), text = text });
				j1 = 1;
				for (int i = 0; i < list.Count; i++) {
					var cur = list[i];
					if (cur.Value.StartsWith(open + ";")) {
						xlistitem z = stack.Pop();
						z.stop = list[i].Key;
						z.text = text.Substring(z.start, z.stop + 3 + z.type.Length - z.start);
						stack.Peek().sublists.Add(z);
					}
					else {
						stack.Push(new xlistitem());
						stack.Peek().type = list[i].Value.Substring(open.Length, list[i].Value.Length - open.Length - close.Length);
						stack.Peek().start = list[i].Key;
						stack.Peek().number = j1++;
					}
				}

				// After the loop only the root should remain; itemizing it converts every nested
				// list and yields the new document text.
				xlistitem root = stack.Pop();
				root.itemize();
				text = root.text;
			}

			// Inserts "@;TF@\n" before the nearest following "@TF@", "@;content@" or "@;problem@",
			// or at the end of the text. Example: "@TF@ a @TF@ b @;content@" becomes "@TF@ a
			// @;TF@\n@TF@ b @;TF@\n@;content@". Searching from j1 + 4 skips the current tag, and
			// the inserted "@;TF@" never matches "@TF@".
			j1 = text.IndexOf("@TF@");
			while (j1 > 0) {
				int i = text.Length;
				foreach (var o2 in new String[] { "@TF@", "@;content@", "@;problem@" }) {
					int k = text.IndexOf(o2, j1 + 4);
					if (k > 0 && k < i) i = k;
				}
				text = text.Substring(0, i) + "@;TF@\n" + text.Substring(i);

				j1 = text.IndexOf("@TF@", j1 + 4);
			}

			// File.WriteAllText overwrites an existing .xmu of the same name.
			File.WriteAllText(newFile, text);

			return newFile;
		}
		
		/// <summary>
		/// One list in the conversion tree: type is "itemize" or "enumerate", start and stop are
		/// tag positions in the full text, text is the list's own slice (the whole document for the
		/// root), and number keys its placeholder.
		/// </summary>
		class xlistitem {
			public List<xlistitem> sublists { get; set; } = new List<xlistitem>();
			public string type { get; set; } = null;
			public int start { get; set; } = -1;
			public int stop { get; set; } = -1;
			public string text { get; set; } = null;
			public int number { get; set; } = -1;

			public void itemize() {
				for (int i = 0; i < this.sublists.Count; i++) {
					this.text = this.text.Replace(this.sublists[i].text, "@@meckupgrade" + this.sublists[i].number + "@@");
					this.sublists[i].itemize();
				}

				int j = this.text.IndexOf("\\item");
				while (j > 0) {
					this.text = this.text.Substring(0, j) + "@item@" + this.text.Substring(j + 5);
					int k = this.text.IndexOf("@;" + this.type);
					int l = this.text.IndexOf("\\item");
					if (l > 0 && l < k) k = l;
					this.text = this.text.Substring(0, k) + "@;item@\n" + this.text.Substring(k);

					j = this.text.IndexOf("\\item");
				}

				for (int i = 0; i < this.sublists.Count; i++) {
					this.text = this.text.Replace("@@meckupgrade" + this.sublists[i].number + "@@", this.sublists[i].text);
				}
			}
		}

		/// <summary>
		/// Installs the release chosen in the dialog; success is judged only by whether a Matlab
		/// status string exists afterwards.
		/// </summary>
		private void ribbonMatlabCheck_Click(object sender, RoutedEventArgs e) {

			MatlabInfo dialog = new MatlabInfo(CrashReport.Instance.VersionPython, CrashReport.Instance.Matlab);
			if (dialog.ShowDialog() == true) {
				install_matlab(dialog.InstallVersion);

				if (String.IsNullOrEmpty(CrashReport.Instance.Matlab)) MessageBox.Show("The Matlab installation may have failed!", "Matlab not installed", MessageBoxButton.OK, MessageBoxImage.Error);
				else MessageBox.Show("Matlab was successfully installed.", "Matlab installed", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void ribbonPipPackages_Click(object sender, RoutedEventArgs e) {
			Pip config = new Pip();
			config.ShowDialog();
		}

		/// <summary>
		/// When the settings are accepted, every open editor is reconfigured, not only the active
		/// one.
		/// </summary>
		private void ribbonOptions_Click(object sender, RoutedEventArgs e) {
			Settings config = new Settings();
			if (config.ShowDialog() == true) {
				for (int i = 0; i < tabDocking.Items.Count; i++) ((UserDocument)((TabItem)tabDocking.Items[i]).Content).ConfigureEditor();
			}
		}

		private void ribbonAbout_Click(object sender, RoutedEventArgs e) {
			About about = new About(CrashReport.Instance.VersionZalsadex, CrashReport.Instance.VersionPython, CrashReport.Instance.Git);
			about.ShowDialog();
		}

		private void ribbonExit_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		private void ribbonCopy_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Copy();
		}

		private void ribbonPaste_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Paste();
		}

		private void ribbonCut_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Cut();
		}

		private void ribbonGoto_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			// Line numbers range from 1 to the document's line count, starting at the caret line.
			Goto goto_ = new Goto("Go to line", 1, doc.LineCount);
			goto_.Value = doc.CaretLine;
			if (goto_.ShowDialog() == true) {
				doc.CaretLine = goto_.Value;
			}
		}

		/// <summary>
		/// Saves first so the compiler reads the current text. Exam documents with more than limit
		/// instances are refused. Matlab is installed on demand and the daemon started when the
		/// document needs it. The user then picks an output folder, which starts in the document's
		/// own folder.
		/// </summary>
		private void ribbonCompile_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			if (doc.PropertyProblemType == null) {
				MessageBox.Show("This task type is not supported!", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			if (doc.Unsaved) doc.Save(false);

			if (doc.PropertyProblemType == ProblemType.Exam && doc.GetInstances() > limit) {
				MessageBox.Show("In the free version, the possible instances are limited to " + limit + ".", "Feature not available", MessageBoxButton.OK, MessageBoxImage.Information);
				System.Diagnostics.Process.Start("https://editor-home.example");
				return;
			}

			FileInfo _fileInfo = new FileInfo(doc.ContentId);
			if (_fileInfo.Exists) {
				if (doc.MatlabRequired()) {
					if (String.IsNullOrEmpty(CrashReport.Instance.Matlab))
						install_matlab();

					if (GlobalOptions.Instance.ZalsadexOptions.UseMatlabDaemon) {
						if (matlabDaemon == null) matlabDaemon = new MatlabDaemon();
						matlabDaemon.StartDaemon();
					}
				}

				System.Windows.Forms.FolderBrowserDialog dialogPath = new System.Windows.Forms.FolderBrowserDialog {
					Description = "Select output folder",
					ShowNewFolderButton = true,
					SelectedPath = _fileInfo.Directory.FullName
				};

				if (dialogPath.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
					run_async_prog(new ZalsadexCompile(_fileInfo, GlobalOptions.Instance.Temp, dialogPath.SelectedPath, false));
				}
			}
		}

		/// <summary>
		/// Runs the same checks as compile but writes to the document's PreviewFile without asking
		/// for a folder; run_async_prog later loads that HTML into the preview pane.
		/// </summary>
		private void ribbonPreview_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			if (doc.PropertyProblemType == null) {
				MessageBox.Show("This task type is not supported!", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			if (doc.Unsaved) doc.Save(false);

			if (doc.PropertyProblemType == ProblemType.Exam && doc.GetInstances() > limit) {
				MessageBox.Show("In the free version, the possible instances are limited to " + limit + ".", "Feature not available", MessageBoxButton.OK, MessageBoxImage.Information);
				System.Diagnostics.Process.Start("https://editor-home.example");
				return;
			}

			if (File.Exists(doc.ContentId)) {
				if (doc.MatlabRequired()) {
					if (String.IsNullOrEmpty(CrashReport.Instance.Matlab))
						install_matlab();

					if (GlobalOptions.Instance.ZalsadexOptions.UseMatlabDaemon) {
						if (matlabDaemon == null) matlabDaemon = new MatlabDaemon();
						matlabDaemon.StartDaemon();
					}
				}
				run_async_prog(new ZalsadexPreview(new FileInfo(doc.ContentId), GlobalOptions.Instance.Temp, doc.PreviewFile));
			}
		}

		private void ribbonCryForHelp_Click(object sender, RoutedEventArgs e) {
			MessageBox.Show("You can report program errors with a comprehensible description to info@editor-home.example. We will try to fix the errors quickly. For content issues you need to purchase the Pro version to get support.", "Support");
			System.Diagnostics.Process.Start("https://www.editor-home.example");
		}

		private void ribbonEquation_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			// The dialog returns true only when accepted, and only then is its generated code
			// inserted.
			ICodeInsert dialog = new Equation(GlobalOptions.Instance.Temp);
			if (dialog.Dialog()) {
				doc.Insert(dialog.Code);
			}
		}

		private void ribbonTable_Click(object sender, RoutedEventArgs e) {
			// The drop-down item "Import table" of the split button raises this handler and is
			// routed to the import.
			if (sender.GetType() == typeof(RibbonSplitButton) && e.Source.GetType() == typeof(RibbonMenuItem) && ((RibbonMenuItem)e.Source).Header as string == "Import table") {
				ribbonTableImport_Click(null, null);
				return;
			}

			var doc = GetActiveUserDocument();
			if (doc == null) return;

			ICodeInsert code = new Table();
			if (code.Dialog()) {
				doc.Insert(code.Code);
			}
		}

		private void ribbonTableImport_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			var dataConfig = new DataImport() { AskQuestion = true, QuestionText = "Do not write column headers to table", QuestionValue = false };
			if (dataConfig.ShowDialog() == true) {
				var table = new StringBuilder();
				table.AppendLine("@table@");

				if (dataConfig.QuestionValue == false) {
					for (int c = 0; c < dataConfig.Data.Columns.Count; c++) {
						if (c > 0) table.Append(" & ");
						table.Append(dataConfig.Data.Columns[c].ColumnName);
					}
					table.AppendLine(" \\\\");
				}

				for (int r = 0; r < dataConfig.Data.Rows.Count; r++) {
					for (int c = 0; c < dataConfig.Data.Columns.Count; c++) {
						if (c > 0) table.Append(" & ");
						if (dataConfig.Data.Rows[r].ItemArray[c].GetType() == typeof(double))
							table.Append(((double)dataConfig.Data.Rows[r].ItemArray[c]).ToString(System.Globalization.CultureInfo.InvariantCulture));
						else table.Append(dataConfig.Data.Rows[r].ItemArray[c]);
					}
					if (r < dataConfig.Data.Rows.Count - 1) table.AppendLine(" \\\\");
					else table.AppendLine();
				}
				table.AppendLine("@;table@");

				doc.Insert(table.ToString());
			}
		}

		private void ribbonImage_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			// Null for an unsaved new document, so the file dialog falls back to its own default
			// folder.
			string dir_content = File.Exists(doc.ContentId) ? new FileInfo(doc.ContentId).Directory.FullName : null;

			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog {
				CheckFileExists = true,
				CheckPathExists = true,
				Filter = "Images|*.png;*.jpg;*.jpeg;*.gif",
				FilterIndex = 1,
				InitialDirectory = dir_content,
				Multiselect = true,
				Title = "Select image to insert",
				ValidateNames = true
			};
			if (dlg.ShowDialog() == true) {
				string[] filenames = new string[] { };
				if (dlg.FileNames != null && dlg.FileNames.Length > 0) {
					filenames = dlg.FileNames;
				}

				string code = "";
				// Each chosen image gets its own properties dialog; only accepted ones add code,
				// and the combined text is inserted even when it is empty.
				for (int i = 0; i < filenames.Length; i++) {
					var image = new ImageProperties(filenames[i], dir_content);

					if (image.ShowDialog() == true) {
						code += image.Code;
					}
				}
				doc.Insert(code);
			}
		}

		private void ribbonLineBreak_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Insert("@lb;@");
		}

		private void ribbonParagraph_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Insert("@pb;@\n");
		}

		private void ribbonLine_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Insert("@hr;@\n");
		}

		private void ribbonPlot_Click(object sender, RoutedEventArgs e) {
			if (sender.GetType() == typeof(RibbonSplitButton) && e.Source.GetType() == typeof(RibbonMenuItem) && ((RibbonMenuItem)e.Source).Header as string == "Plot assistant") {
				ribbonPlotWizard_Click(null, null);
				return;
			}

			var doc = GetActiveUserDocument();
			if (doc == null) return;

			// Inserts a fixed sample plot between matplot tags.
			doc.Insert("@matplot@\nplot([42, 7, 42, 0])\n@;matplot@");
		}

		private void ribbonPlotWizard_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			ICodeInsert dialog = new Matplot();
			if (dialog.Dialog()) {
				doc.Insert(dialog.Code);
			}
		}

		/// <summary>
		/// Plain list by default; the split button's "Task list" item switches to a numbered list.
		/// Both insert one empty item.
		/// </summary>
		private void ribbonListClick(object sender, RoutedEventArgs e) {
			string t = "itemize";
			if (sender.GetType() == typeof(RibbonSplitButton) && e.Source.GetType() == typeof(RibbonMenuItem) && ((RibbonMenuItem)e.Source).Header as string == "Task list") {
				t = "enumerate";
			}

			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Insert("@" + t + "@\n@item@\n\n@;item@\n@;" + t + "@");
		}

		/// <summary>
		/// The ribbon-to-document handlers here and below write the control state straight into the
		/// active document's properties.
		/// </summary>
		private void ribbonConfigMatlab_Change(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.PropertyMatlab = ribbonCheckboxMatlab.IsChecked;
		}

		private void ribbonConfigLanguage_Change(object sender, RoutedPropertyChangedEventArgs<object> e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.PropertyLanguageString = ribbonGalleryLanguage.SelectedValue as string;
		}

		private void ribbonConfigRoundedNote_Change(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.PropertyRoundedNote = ribbonCheckboxRoundedNote.IsChecked;
		}

		private void ribbonConfigShuffleTasks_Change(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.PropertyShuffleTasks = ribbonCheckboxShuffleTasks.IsChecked;
		}

		/// <summary>
		/// The formatting buttons here and below hand a matching opening and closing tag pair to
		/// Arround.
		/// </summary>
		private void ribbonBold_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Arround("@em@\n", "@;em@\n");
		}
		private void ribbonItalic_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Arround("@it@\n", "@;it@\n");
		}
		private void ribbonUnderline_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Arround("@uline@\n", "@;uline@\n");
		}
		private void ribbonSmaller_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Arround("@small@\n", "@;small@\n");
		}
		private void ribbonCode_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Arround("@lstlisting@\n", "@;lstlisting@\n");
		}
		private void ribbonTextLeft_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Arround("@left@\n", "@;left@\n");
		}
		private void ribbonTextCenter_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Arround("@center@\n", "@;center@\n");
		}
		private void ribbonTextRight_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Arround("@right@\n", "@;right@\n");
		}

		private void ribbonNumericInput_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			ICodeInsert code;
			// The numeric answer dialog starts from the current rounded-note ribbon setting.
			code = new InputNumericalans(ribbonCheckboxRoundedNote.IsChecked == true);

			if (code.Dialog()) {
				doc.Insert(code.Code);
			}
		}

		private void ribbonTextInput_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			ICodeInsert code;
			code = new InputTextans();

			if (code.Dialog()) {
				doc.Insert(code.Code);
			}
		}

		private void ribbonMultiChoice_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			ICodeInsert code;
			code = new InputChooseans();

			if (code.Dialog()) {
				doc.Insert(code.Code);
			}
		}

		private void ribbonDragDrop_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			if (doc.Unsaved) doc.Save(false);

			ICodeInsert code;
			code = new DragDropImages(doc.ContentId);

			if (code.Dialog()) {
				TextEditor edit = (TextEditor)((Grid)doc.Content).Children[0];

				int from = edit.Document.Text.IndexOf(@"@content@");
				int to = edit.Document.Text.IndexOf(@"@;content@");
				if (from > 0 && from < to - 10) {
					string text = edit.Document.Text.Substring(0, from) + code.Code.TrimStart() + "\t" + edit.Document.Text.Substring(from);

					string dragdrop = "\t@dragdrop(100, \"bg\", { ";
					// Pairs zones and items by index up to the shorter list. Example: zones z1,z2
					// and items i1,i2 give { "z1":"i1", "z2":"i2" }, ["z1","z2"], ["i1","i2"].
					for (int i = 0; i < Math.Min(((DragDropImages)code).DragItems.Length, ((DragDropImages)code).DropZones.Length); i++) {
						if (i > 0) dragdrop += ", ";
						dragdrop += "\"" + ((DragDropImages)code).DropZones[i] + "\":\"" + ((DragDropImages)code).DragItems[i] + "\"";
					}
					dragdrop += " }, [\"" + String.Join("\",\"", ((DragDropImages)code).DropZones) + "\"], [\"" + String.Join("\",\"", ((DragDropImages)code).DragItems) + "\"])@";
					
					// Assigning Document.Text replaces the whole text, and Replace acts on every
					// "@;content@" occurrence.
					edit.Document.Text = text.Replace(@"@;content@", dragdrop + "\n\t@;content@");
				}
				else doc.Insert(code.Code);
			}
		}

		private void ribbonSearch_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Search();
		}

		private void ribbonReplace_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			doc.Replace();
		}

		private void ribbonImportFromFile_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog {
				CheckFileExists = true,
				CheckPathExists = true,
				Filter = "Data source|*.xlsx;*.csv|Excel|*.xlsx|CSV|*.csv",
				FilterIndex = 1,
				Multiselect = false,
				Title = "Select data source"
			};

			if (dlg.ShowDialog() == true) {
				ICodeInsert code = new InputTrueFalseImport(new FileInfo(dlg.FileName));
				if (code.Dialog()) {
					// Trailing whitespace is cut so exactly one newline follows the inserted
					// block.
					doc.Insert(code.Code.TrimEnd() + "\n");
				}
			}
		}

		private void ribbonImportAsFile_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			FileInfo docFile = new FileInfo(doc.ContentId);

			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog {
				CheckFileExists = true,
				CheckPathExists = true,
				Filter = "Excel|*.xls",
				FilterIndex = 1,
				Multiselect = false,
				Title = "Select data source"
			};

			if (dlg.ShowDialog() == true) {
				FileInfo dataFile = new FileInfo(dlg.FileName);
				string output = "";

				// Writes the file name when it sits beside the document, a relative path for a
				// subfolder, else the absolute path. Example: document C:\x\a.xmu and data
				// C:\x\d\t.xls give "d\t.xls". The appended "\" stops C:\x2 from counting as a
				// subfolder of C:\x.
				if (docFile.Directory.FullName == dataFile.Directory.FullName) output = dataFile.Name;
				else if (dataFile.Directory.FullName.StartsWith(docFile.Directory.FullName + "\\")) output = dataFile.FullName.Substring(docFile.Directory.FullName.Length+1);
				else output = dlg.FileName;

				doc.Insert("@importTF@\n\t\t\t" + output + "\n\t\t@;importTF@");
			}
		}

		private void ribbonGotoQuestion_Click(object sender, RoutedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) return;

			// Each "@TF@" line counts as one question; the dialog is 1-based, hence Value - 1 into
			// the array.
			DocumentLine[] lines = doc.Search("@TF@");
			if (lines == null) return;
			if (lines.Length == 0) return;

			var goto_ = new Goto("Go to question", 1, lines.Length);
			goto_.Value = 1;
			if (goto_.ShowDialog() == true) {
				doc.CaretLine = lines[goto_.Value-1].LineNumber;
			}
		}

		private void ribbonProFeature_Click(object sender, RoutedEventArgs e) {
			MessageBox.Show("This feature is only available in the Pro version.\n\nIn the Free version, tasks and exams can only be exported for Moodle. In the Pro version, other formats such as LaTeX and QTI are available.", "Feature not available", MessageBoxButton.OK, MessageBoxImage.Information);
			System.Diagnostics.Process.Start("https://editor-home.example");
		}

		private void ribbonConfigParmeterFile_Change(object sender, RoutedEventArgs e) {
			MessageBox.Show("This feature is only available in the Pro version.\n\nWrites the randomized values to a machine-readable file, e.g. for automated post-correction.", "Feature not available", MessageBoxButton.OK, MessageBoxImage.Information);
			System.Diagnostics.Process.Start("https://editor-home.example");
			// The checkbox is unticked again at once, so the option can never stay on.
			ribbonCheckboxParameter.IsChecked = false;
		}

		/// <summary>
		/// With no tab selected the ribbon falls back to fixed defaults. Otherwise blocks are
		/// re-read, the ribbon is synced and the document's last stored preview, or a blank page,
		/// is shown.
		/// </summary>
		private void tabDocking_SelectionChanges(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			var doc = GetActiveUserDocument();
			if (doc == null) {
				ribbonCheckboxMatlab.IsChecked = false;
				ribbonGalleryLanguage.SelectedValue = "Not defined";
				ribbonCheckboxRoundedNote.IsChecked = true;
				ribbonCheckboxShuffleTasks.IsChecked = true;
				return;
			}

			doc.ReadBlocks();
			ribbonCheckboxMatlab.IsChecked = doc.PropertyMatlab;
			ribbonGalleryLanguage.SelectedValue = doc.PropertyLanguageString;
			ribbonCheckboxRoundedNote.IsChecked = doc.PropertyRoundedNote;
			ribbonCheckboxShuffleTasks.IsChecked = doc.PropertyShuffleTasks;

			string content = "<html></html>";
			hyperPreview.NavigateUri = null;

			if (File.Exists(doc.PreviewFile)) {
				content = File.ReadAllText(doc.PreviewFile);
				hyperPreview.NavigateUri = new Uri(doc.PreviewFile);
			}

			try {
				if (UseEdge) webView.NavigateToString(content);
				else webBrowser.NavigateToString(content);
			}
			catch { logContent.Text += "\nPreview exception!\n"; }

			ActiveType = doc.PropertyProblemType;
		}

		/// <summary>
		/// Finds the tab whose Name equals the button's CommandParameter, offers to save, removes
		/// it, and swallows any exception. Renaming afterwards keeps names equal to positions:
		/// closing titem1 of three leaves titem0 and titem1.
		/// </summary>
		private void tabItemBtnDelete_Click(object sender, RoutedEventArgs e) {
			try {
				int idx = -1;
				if (sender != null) {
					string name = (string)((Button)sender).CommandParameter;

					for (int i = 0; i < tabDocking.Items.Count && idx < 0; i++) {
						if (((TabItem)tabDocking.Items[i]).Name == name) {
							idx = i;
						}
					}
				}
				if (idx >= 0) {
					var doc = (UserDocument)((TabItem)tabDocking.Items[idx]).Content;
					if (doc.Unsaved) {
						if (MessageBox.Show("Should document '" + doc.Title.Substring(0, doc.Title.Length - 1) + "' be saved before closing?", "Save before closing?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
							doc.Save(false);
						}
					}
					tabDocking.Items.RemoveAt(idx);
				}
			}
			catch { }

			for (int i = 0; i < tabDocking.Items.Count; i++) ((TabItem)tabDocking.Items[i]).Name = "titem" + i;
		}

		/// <summary>
		/// Null when no tab is selected; every ribbon handler checks for this before acting.
		/// </summary>
		private UserDocument GetActiveUserDocument() {
			if (tabDocking.SelectedIndex < 0) return null;
			return (UserDocument)((TabItem)tabDocking.SelectedItem).Content;
		}
		
		private void Hyperlink_Preview_Click(object sender, RoutedEventArgs e) {
			var uri = ((Hyperlink)sender).NavigateUri;
			// Only a preview file that still exists is opened with its default shell handler.
			if (uri != null && File.Exists(uri.LocalPath)) {
				System.Diagnostics.Process.Start(uri.LocalPath);
			} else {
				MessageBox.Show("No preview was generated.", "Preview not found", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void Hyperlink_Update_Click(object sender, RoutedEventArgs e) {
			System.Diagnostics.Process.Start("https://go.microsoft.com/fwlink/p/?LinkId=2124703");
		}

		/// <summary>
		/// Ctrl+S, O, G and H map to save, open, go-to and replace. F5 or Shift+F9 previews, F6 or
		/// Shift+F10 compiles. F4 re-reads the document blocks and syncs the ribbon, treating a
		/// null property as unchecked, and is not marked handled.
		/// </summary>
		private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
			var ctrl = e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.RightCtrl);
			var shift = e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.LeftShift) || e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.RightShift);

			if (ctrl && e.Key == System.Windows.Input.Key.S) {
				var doc = GetActiveUserDocument();
				if (doc != null) doc.Save(false);
				e.Handled = true;
			}
			if (ctrl && e.Key == System.Windows.Input.Key.O) {
				ribbonOpen_Click(null, null);
				e.Handled = true;
			}
			if (ctrl && e.Key == System.Windows.Input.Key.G) {
				ribbonGoto_Click(null, null);
				e.Handled = true;
			}
			if (ctrl && e.Key == System.Windows.Input.Key.H) {
				ribbonReplace_Click(null, null);
				e.Handled = true;
			}

			if (e.Key == System.Windows.Input.Key.F1) {
				System.Diagnostics.Process.Start("https://campus-forum.example/mod/forum/view.php?id=1317436");
				e.Handled = true;
			}

			if (e.Key == System.Windows.Input.Key.F4) {
				var doc = GetActiveUserDocument();
				if (doc == null) return;

				doc.ReadBlocks();
				ribbonCheckboxMatlab.IsChecked = doc.PropertyMatlab == true;
				ribbonGalleryLanguage.SelectedValue = doc.PropertyLanguageString;
				ribbonCheckboxRoundedNote.IsChecked = doc.PropertyRoundedNote == true;
				ribbonCheckboxShuffleTasks.IsChecked = doc.PropertyShuffleTasks == true;
				ActiveType = doc.PropertyProblemType;
			}

			if (e.Key == System.Windows.Input.Key.F5 || (shift && e.Key == System.Windows.Input.Key.F9)) {
				ribbonPreview_Click(null, null);
				e.Handled = true;
			}
			if (e.Key == System.Windows.Input.Key.F6 || (shift && e.Key == System.Windows.Input.Key.F10)) {
				ribbonCompile_Click(null, null);
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Stops only the most recently started job; a no-op before any job has run.
		/// </summary>
		private void btnCancelCompiler_Click(object sender, RoutedEventArgs e) {
			if (execute == null) return;
			execute.Stop();
		}

		/// <summary>
		/// Collects process output between clock ticks; drained by the tick and the Exit handler.
		/// </summary>
		private TextPuffer compilerBuffer = new TextPuffer();
		
		private Clock clock = new Clock();

		/// <summary>
		/// Highest instance count allowed for Exam documents in both compile and preview.
		/// </summary>
		const int limit = 200;
	}
}
