using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Devart.Shell
{
  public enum SkinColors
  {
    TextBoxColor,
    RibbonBackgroundColor,
    TablePropertiesMainGroup,
    BarEditItemBackground
  }

  public interface IVisualStyleService
  {
    Color GetColor(SkinColors color);
  }

  /// <summary>
  /// The plain WinForms look: skin colours are the system colours.
  /// </summary>
  public class VisualStyleService : IVisualStyleService
  {
    public Color GetColor(SkinColors color)
    {
      switch (color)
      {
        case SkinColors.TextBoxColor:
        case SkinColors.BarEditItemBackground:
          return SystemColors.Window;
        case SkinColors.TablePropertiesMainGroup:
          return SystemColors.ControlLight;
        default:
          return SystemColors.Control;
      }
    }
  }

  public enum MessageIcon
  {
    Question,
    Warning
  }

  public interface IMessageService
  {
    bool AskQuestion(IWin32Window owner, string text);

    void ShowError(IWin32Window owner, string format, params object[] args);

    /// <summary>
    /// Shows the text with the given buttons; returns the index of the button chosen (the cancel
    /// button's index when the dialog is closed otherwise).
    /// </summary>
    int ShowMessage(IWin32Window owner, string text, string caption, string[] buttons, int defaultButton, int cancelButton, MessageIcon icon);

    int ShowMessage(IWin32Window owner, string text, string caption, string helpKeyword, string[] buttons, int defaultButton, int cancelButton, MessageIcon icon);

    /// <summary>
    /// As ShowMessage, with a check box (text checkText) that starts as and returns checkValue.
    /// </summary>
    int ShowMessage(IWin32Window owner, string text, string caption, string helpKeyword, string[] buttons, int defaultButton, int cancelButton, MessageIcon icon, string checkText, ref bool checkValue);
  }

  /// <summary>
  /// Message boxes; in console mode the texts go to the console (questions are answered no).
  /// </summary>
  public class MessageService : IMessageService
  {
    public bool AskQuestion(IWin32Window owner, string text)
    {
      if (ServiceManager.ConsoleMode)
      {
        Console.Error.WriteLine(text);
        return false;
      }
      return MessageBox.Show(owner, text, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
    }

    public void ShowError(IWin32Window owner, string format, params object[] args)
    {
      string text = args == null || args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args);
      if (ServiceManager.ConsoleMode)
        Console.Error.WriteLine(text);
      else
        MessageBox.Show(owner, text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public int ShowMessage(IWin32Window owner, string text, string caption, string[] buttons, int defaultButton, int cancelButton, MessageIcon icon)
    {
      return ShowMessage(owner, text, caption, null, buttons, defaultButton, cancelButton, icon);
    }

    public int ShowMessage(IWin32Window owner, string text, string caption, string helpKeyword, string[] buttons, int defaultButton, int cancelButton, MessageIcon icon)
    {
      bool check = false;
      return ShowMessage(owner, text, caption, helpKeyword, buttons, defaultButton, cancelButton, icon, null, ref check);
    }

    /// <summary>
    /// In console mode the text is written and the cancel button is the answer.
    /// </summary>
    public int ShowMessage(IWin32Window owner, string text, string caption, string helpKeyword, string[] buttons, int defaultButton, int cancelButton, MessageIcon icon, string checkText, ref bool checkValue)
    {
      if (ServiceManager.ConsoleMode)
      {
        Console.Error.WriteLine(text);
        return cancelButton;
      }
      using (MessageDialog dialog = new MessageDialog(text, caption, buttons, defaultButton, cancelButton, icon, checkText, checkValue))
      {
        dialog.ShowDialog(owner);
        checkValue = dialog.Checked;
        return dialog.Result;
      }
    }

    private sealed class MessageDialog : Form
    {
      private readonly CheckBox checkBox;

      public MessageDialog(string text, string caption, string[] buttons, int defaultButton, int cancelButton, MessageIcon icon, string checkText, bool checkValue)
      {
        Result = cancelButton;
        Text = string.IsNullOrEmpty(caption) ? Application.ProductName : caption;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = MaximizeBox = ShowInTaskbar = false;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;

        TableLayoutPanel layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(12) };
        PictureBox picture = new PictureBox { Image = (icon == MessageIcon.Warning ? SystemIcons.Warning : SystemIcons.Question).ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize };
        layout.Controls.Add(picture, 0, 0);
        layout.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(480, 0) }, 1, 0);
        if (checkText != null)
        {
          checkBox = new CheckBox { Text = checkText, Checked = checkValue, AutoSize = true };
          layout.Controls.Add(checkBox, 1, 1);
        }
        FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
        for (int i = buttons.Length - 1; i >= 0; i--)
        {
          int index = i;
          Button button = new Button { Text = buttons[i], AutoSize = true };
          button.Click += delegate { Result = index; Close(); };
          row.Controls.Add(button);
          if (i == defaultButton)
            AcceptButton = button;
          if (i == cancelButton)
            CancelButton = button;
        }
        layout.Controls.Add(row, 1, 2);
        Controls.Add(layout);
      }

      public int Result { get; private set; }

      public bool Checked
      {
        get { return checkBox != null && checkBox.Checked; }
      }
    }
  }

  /// <summary>
  /// Base of the events published with a payload of type TPayload.
  /// </summary>
  public class CompositePresentationEvent<TPayload>
  {
  }
}
