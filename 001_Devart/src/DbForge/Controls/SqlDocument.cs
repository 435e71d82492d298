using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Devart.DbForge.Data;
using Devart.DbForge.LanguageService;
using Devart.DbForge.LanguageService.Lexer;
using Devart.Shell;
using Devart.Shell.Parsing;

namespace Devart.DbForge.Controls
{
  /// <summary>
  /// A view that shows rows (the results of a run); it can be made read-only.
  /// </summary>
  public interface IDataView
  {
    bool ReadOnly { get; set; }
  }

  /// <summary>
  /// An SQL text document: the text in its text view ("Text", "Design" and "Code" all show the
  /// text, coloured by the provider's CodeColorizer), a toolbar that runs it on a connection of
  /// the provider, the rows of the run in the "Data" view and its errors in a list. Parameters
  /// the text names are asked for before a run.
  /// </summary>
  public class SqlDocument : IDocument, IDocumentView, IErrorProvider, IDisposable
  {
    /// <summary>
    /// One view of the document; its control is made by CreateViewControl.
    /// </summary>
    protected class SqlDocumentView : IDocumentView
    {
      public SqlDocumentView(string name)
      {
        Name = name;
      }

      public string Name { get; private set; }

      public Control Control { get; set; }
    }

    /// <summary>
    /// The rows of the run, one tab per row set.
    /// </summary>
    private class ResultsView : TabControl, IDataView
    {
      private bool readOnly;

      public bool ReadOnly
      {
        get { return readOnly; }
        set
        {
          readOnly = value;
          foreach (TabPage page in TabPages)
            ((DataGridView)page.Controls[0]).ReadOnly = value;
        }
      }

      public void ShowResults(IList<DataTable> tables)
      {
        TabPages.Clear();
        for (int i = 0; i < tables.Count; i++)
        {
          TabPage page = new TabPage("Result " + (i + 1));
          page.Controls.Add(new DataGridView { Dock = DockStyle.Fill, DataSource = tables[i], ReadOnly = readOnly, AllowUserToAddRows = false });
          TabPages.Add(page);
        }
      }
    }

    /// <summary>
    /// The text view: colours its text line by line as the colorizer says, again whenever the
    /// text changes; the lexer state goes on from one line to the next, so a comment or string
    /// that spans lines keeps its colour.
    /// </summary>
    private class CodeView : RichTextBox
    {
      private readonly CodeColorizer colorizer;
      // The text as it was coloured last (null: nothing coloured yet) and the lexer state at the
      // start of each of its lines.
      private string colored;
      private LexerState[] starts = new LexerState[0];
      private bool colorizing;

      public CodeView(CodeColorizer colorizer)
      {
        this.colorizer = colorizer;
      }

      /// <summary>
      /// A text set anew has no colours yet.
      /// </summary>
      public override string Text
      {
        get { return base.Text; }
        set
        {
          colored = null;
          base.Text = value;
        }
      }

      protected override void OnTextChanged(EventArgs e)
      {
        Colorize();
        base.OnTextChanged(e);
      }

      /// <summary>
      /// Once its window is made, Mono's text box gives a text set before that the box's own font
      /// and colour again: the colours go on after that.
      /// </summary>
      protected override void OnHandleCreated(EventArgs e)
      {
        base.OnHandleCreated(e);
        colored = null;
        Colorize();
      }

      /// <summary>
      /// Colours the lines that hold characters changed since the text was coloured last, or that
      /// now start in another lexer state; the others keep their colours (under Mono each
      /// selection walks the text). Before the window is made there is nothing to colour yet.
      /// </summary>
      private void Colorize()
      {
        if (colorizing || !IsHandleCreated)
          return;
        colorizing = true;
        int start = SelectionStart;
        int length = SelectionLength;
        string text = Text;
        string[] lines = Lines;
        int first = 0;
        int last = 0;
        if (colored == text)
          first = lines.Length;
        else if (colored != null)
        {
          int common = Math.Min(text.Length, colored.Length);
          int prefix = 0;
          while (prefix < common && text[prefix] == colored[prefix])
            prefix++;
          int suffix = 0;
          while (suffix < common && text[text.Length - 1 - suffix] == colored[colored.Length - 1 - suffix])
            suffix++;
          // Text put in (or taken out) beside the same text could stand at any place where prefix
          // and suffix overlap: the characters of all those places count as changed.
          int kept = Math.Min(suffix, common - prefix);
          int from = prefix - (suffix - kept);
          int to = Math.Max(from, text.Length - kept - 1);
          first = Math.Min(text.Take(from).Count(c => c == '\n'), starts.Length);
          last = Math.Max(0, Math.Min(lines.Length - 1 - text.Take(to).Count(c => c == '\n'), starts.Length - first));
        }
        LexerState state = new LexerState();
        LexerState[] lineStates = new LexerState[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
          int old = i < first ? i : i >= lines.Length - last ? i - lines.Length + starts.Length : -1;
          bool same = old >= 0 && state.StateToken == starts[old].StateToken && state.Depth == starts[old].Depth && state.Tag == starts[old].Tag;
          lineStates[i] = new LexerState { StateToken = state.StateToken, Depth = state.Depth, Tag = state.Tag };
          IList<KeyValuePair<SqlToken, Color>> tokens = colorizer.Colorize(lines[i], state);
          if (!same)
            ColorLine(GetFirstCharIndexFromLine(i), tokens);
        }
        colored = text;
        starts = lineStates;
        Select(start, length);
        colorizing = false;
      }

      /// <summary>
      /// Neighbouring tokens of one colour are coloured at once.
      /// </summary>
      private void ColorLine(int lineStart, IList<KeyValuePair<SqlToken, Color>> tokens)
      {
        for (int i = 0; i < tokens.Count; )
        {
          int j = i;
          while (j + 1 < tokens.Count && tokens[j + 1].Value == tokens[i].Value)
            j++;
          int from = lineStart + tokens[i].Key.Start;
          Select(from, lineStart + tokens[j].Key.Start + tokens[j].Key.Text.Length - from);
          SelectionColor = tokens[i].Value;
          i = j + 1;
        }
      }
    }

    private class Error : IError
    {
      public string Description;
      public object Value;
    }

    private readonly IIocContainer container;
    private readonly Encoding encoding;
    private readonly Panel panel;
    private readonly TextBox connectionBox;
    private readonly ListView errorList;
    private readonly Label statusLabel;
    private readonly SqlDocumentView textView;
    private readonly SqlDocumentView dataView;
    private readonly Timer timer = new Timer { Interval = 100 };
    private IDataConnectionSupport connectionSupport;
    private SqlExecutor executor;

    public SqlDocument(IIocContainer container, string fileName, string initialView, Encoding encoding, IHierarchy hierarchy, INode item)
    {
      this.container = container;
      this.encoding = encoding ?? Encoding.UTF8;
      FileName = fileName;

      textView = new SqlDocumentView(initialView == null || initialView == "Data" ? "Code" : initialView);
      dataView = new SqlDocumentView("Data");
      CreateViewControl(textView);
      CreateViewControl(dataView);

      FlowLayoutPanel toolbar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30, WrapContents = false };
      toolbar.Controls.Add(new Label { Text = "Connection:", AutoSize = true, Margin = new Padding(3, 7, 0, 0) });
      connectionBox = new TextBox { Width = 420 };
      toolbar.Controls.Add(connectionBox);
      Button execute = new Button { Text = "Execute", AutoSize = true };
      execute.Click += delegate { Execute(false); };
      Button stop = new Button { Text = "Stop", AutoSize = true };
      stop.Click += delegate { Cancel(); };
      toolbar.Controls.Add(execute);
      toolbar.Controls.Add(stop);

      errorList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
      errorList.Columns.Add("Error", 600);
      errorList.DoubleClick += delegate { if (errorList.SelectedItems.Count > 0) NavigateToError((IError)errorList.SelectedItems[0].Tag); };
      TabControl bottom = new TabControl { Dock = DockStyle.Fill };
      TabPage dataPage = new TabPage(dataView.Name);
      dataView.Control.Dock = DockStyle.Fill;
      dataPage.Controls.Add(dataView.Control);
      TabPage errorPage = new TabPage("Error List");
      errorPage.Controls.Add(errorList);
      bottom.TabPages.Add(dataPage);
      bottom.TabPages.Add(errorPage);

      SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
      textView.Control.Dock = DockStyle.Fill;
      split.Panel1.Controls.Add(textView.Control);
      split.Panel2.Controls.Add(bottom);
      statusLabel = new Label { Dock = DockStyle.Bottom, Height = 20 };

      panel = new Panel { Dock = DockStyle.Fill };
      panel.Controls.Add(split);
      panel.Controls.Add(statusLabel);
      panel.Controls.Add(toolbar);
      panel.HandleCreated += delegate { split.SplitterDistance = Math.Max(50, split.Height / 2); };
      timer.Tick += delegate { if (executor.IsDone) EndRun(); };
    }

    public string FileName { get; private set; }

    /// <summary>
    /// Whether the user may switch the database of the document's connection.
    /// </summary>
    public bool AllowChangeDatabase { get; set; }

    public string Text
    {
      get { return textView.Control.Text; }
      set { textView.Control.Text = value; }
    }

    /// <summary>
    /// The connection the text runs on; set, or made from the connection string in the toolbar.
    /// </summary>
    public IDataConnectionSupport ConnectionSupport
    {
      get { return connectionSupport; }
      set
      {
        connectionSupport = value;
        connectionBox.Text = value != null ? value.ConnectionString : string.Empty;
      }
    }

    /// <summary>
    /// The executor of the last run (null before the first).
    /// </summary>
    public SqlExecutor Executor
    {
      get { return executor; }
    }

    public IList<IError> Errors
    {
      get
      {
        List<IError> result = new List<IError>();
        foreach (ListViewItem entry in errorList.Items)
          result.Add((IError)entry.Tag);
        return result;
      }
    }

    #region IDocumentView

    string IDocumentView.Name
    {
      get { return string.IsNullOrEmpty(FileName) ? "SQL" : Path.GetFileName(FileName); }
    }

    public Control Control
    {
      get { return panel; }
    }

    #endregion

    /// <summary>
    /// Makes the control of a view: the rows for "Data", an editor of the text for the others,
    /// coloured by the CodeColorizer of the provider's container.
    /// </summary>
    protected virtual void CreateViewControl(IDocumentView view)
    {
      SqlDocumentView sqlView = (SqlDocumentView)view;
      if (view.Name == "Data")
        sqlView.Control = new ResultsView();
      else
        sqlView.Control = new CodeView(container.Resolve<CodeColorizer>()) { ScrollBars = RichTextBoxScrollBars.Both, WordWrap = false, AcceptsTab = true, DetectUrls = false, Font = new Font(FontFamily.GenericMonospace, 10f) };
    }

    public void Load(string moniker)
    {
      FileName = moniker;
      Text = File.ReadAllText(moniker, encoding);
    }

    /// <summary>
    /// Runs the text on the connection: asks for the parameters the text names, then runs it on a
    /// thread (with wait, on this one) and shows the rows and errors when it is done.
    /// </summary>
    public void Execute(bool wait)
    {
      if (executor != null && !executor.IsDone)
        return;
      try
      {
        if (connectionSupport == null || connectionSupport.ConnectionString != connectionBox.Text)
        {
          IDataConnectionSupport support = container.Resolve<IDataConnectionSupport>();
          support.ConnectionString = connectionBox.Text;
          if (connectionSupport != null && connectionSupport.IsOpen)
            connectionSupport.Close();
          connectionSupport = support;
        }
        if (!connectionSupport.IsOpen)
          connectionSupport.Open();
        if (executor == null)
          executor = (SqlExecutor)container.Resolve<ISqlExecutor>();
        if (!PromptForParameters())
          return;
      }
      catch (Exception e)
      {
        ServiceManager.HandleException(panel, e);
        return;
      }
      errorList.Items.Clear();
      statusLabel.Text = "Executing...";
      executor.Sql = Text;
      executor.ConnectionSupport = connectionSupport;
      executor.ErrorProvider = this;
      executor.Moniker = FileName;
      executor.Start(wait);
      if (wait)
        EndRun();
      else
        timer.Start();
    }

    public void Cancel()
    {
      if (executor != null)
        executor.Cancel();
    }

    private void EndRun()
    {
      timer.Stop();
      ((ResultsView)dataView.Control).ShowResults(executor.Results);
      statusLabel.Text = string.Format("{0} result(s), {1} row(s) affected, {2} error(s).", executor.Results.Count, executor.RecordsAffected, executor.Errors.Count);
    }

    /// <summary>
    /// Finds the parameters the text names; when there are any, the provider's parameters
    /// control asks for their types and values (those of the last run come first). False when the
    /// user cancels.
    /// </summary>
    private bool PromptForParameters()
    {
      IDbCommandExtension command = connectionSupport.CreateCommand(Text);
      command.CreateParameters();
      if (command.Parameters.Count == 0)
        return true;
      List<IDataParameter> parameters = new List<IDataParameter>();
      foreach (IDataParameter parameter in command.Parameters)
      {
        IDataParameter previous = null;
        foreach (IDataParameter p in executor.Parameters)
          if (p.ParameterName == parameter.ParameterName)
            previous = p;
        parameters.Add(previous ?? parameter);
      }
      IParametersControl control = container.Resolve<IParametersControl>();
      control.LoadParameters(parameters);
      if (!AskParameters(control))
        return false;
      executor.Parameters.Clear();
      executor.Parameters.AddRange(control.GetParameters().ToArray());
      return true;
    }

    /// <summary>
    /// Shows the parameters control in a dialog; true when the user confirms valid values.
    /// </summary>
    protected virtual bool AskParameters(IParametersControl control)
    {
      using (Form form = new Form { Text = "Edit Parameters", Size = new Size(560, 320), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
      {
        Button ok = new Button { Text = "OK" };
        Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
        buttons.Controls.Add(cancel);
        buttons.Controls.Add(ok);
        Control view = (Control)control;
        view.Dock = DockStyle.Fill;
        form.Controls.Add(view);
        form.Controls.Add(buttons);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        ok.Click += delegate
        {
          if (control.CheckParametersValid())
            form.DialogResult = DialogResult.OK;
        };
        bool result = form.ShowDialog(panel.FindForm()) == DialogResult.OK;
        form.Controls.Remove(view);
        return result;
      }
    }

    #region IErrorProvider

    /// <summary>
    /// Errors of a run come from the executor's thread; they are listed on the window's thread.
    /// </summary>
    public IError AddError(ErrorCategory category, string description, string moniker, object value)
    {
      Error error = new Error { Description = description, Value = value };
      MethodInvoker add = delegate { errorList.Items.Add(new ListViewItem(description) { Tag = error }); };
      if (errorList.IsHandleCreated && errorList.InvokeRequired)
        errorList.BeginInvoke(add);
      else
        add();
      return error;
    }

    public bool CanNavigate(IError error)
    {
      Error e = error as Error;
      return e != null && e.Value is StatementInfo;
    }

    /// <summary>
    /// Selects the statement the error came from.
    /// </summary>
    public void NavigateToError(IError error)
    {
      if (!CanNavigate(error))
        return;
      ISqlStatement statement = ((StatementInfo)((Error)error).Value).SqlStatement;
      TextBoxBase box = textView.Control as TextBoxBase;
      if (box != null && statement != null && statement.StartPosition + statement.Text.Length <= box.TextLength)
      {
        box.Select(statement.StartPosition, statement.Text.Length);
        box.Focus();
      }
    }

    public void OnRemoveError(IError error)
    {
    }

    #endregion

    public void Dispose()
    {
      timer.Dispose();
      if (executor != null)
        executor.TryDispose();
      panel.Dispose();
    }
  }
}
