/*
 * Shows one modal dialog for a DialogBoxData record and writes the user's input back into that
 * record. The constructor builds the window at once: it picks an icon kind from the data's style,
 * adds the buttons in data order, and chooses which text, password or login rows to show. Show
 * runs the window modally while a five-second timer checks whether the data may be closed
 * automatically. When the window closes, the result callback has already stored an Answer action.
 * Show copies the typed texts back first and runs Answer last, so text is written before the
 * button and checkbox are reported.
 */
using NORSANEX;
using CydaTra.UICustom.DialogBox;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CydaTra.UserInteraction
{
    public class InteractionAlert
    {
        private readonly DialogBoxData Data;
        private readonly DialogBoxWindow Dialog;
        /// <summary>
        /// Set by the result delegate built in CreateDialog and run last in Show; if no result is
        /// ever reported it stays null, and no button is written back.
        /// </summary>
        private Action Answer;
        /// <summary>
        /// Static, so only one auto-dismiss check runs at a time across all alerts; a tick that
        /// finds it taken is skipped rather than queued.
        /// </summary>
        private static readonly object Lock = new object();

        public InteractionAlert(DialogBoxData data)
        {
            Data = data;
            Dialog = CreateDialog(data);
        }

        public void Show(EventHandler willShow, EventHandler didShow)
        {
            var dispatcherTimer = new DispatcherTimer();
            // The tick runs on this thread's dispatcher, which keeps pumping inside ShowDialog's
            // modal loop, so checks keep firing while the dialog is open.
            dispatcherTimer.Tick += (Object o, EventArgs a) => { CheckAutoDismissTimer(Data, Dialog); };
            dispatcherTimer.Interval = TimeSpan.FromSeconds(5);

            // Both events are raised with the manager singleton as sender, not this alert.
            willShow?.Invoke(UserInteractionManager.Instance, EventArgs.Empty);
            dispatcherTimer.Start();
            // Blocks until the window closes, either by a button or by the auto-dismiss check.
            Dialog.ShowDialog();
            dispatcherTimer.Stop();
            didShow?.Invoke(UserInteractionManager.Instance, EventArgs.Empty);

            // Kinds not listed here write no text back. The new-password kind writes only the
            // second and third fields, matching the only rows CreateDialog fills for it.
            switch (Data.kind())
            {
                case NORSANEX.DialogBoxData.Kind.PromptTextStringKind:
                    Data.promptTextValue(Dialog.TextBoxText);
                    break;

                case NORSANEX.DialogBoxData.Kind.PromptTextPasswordKind:
                    Data.promptTextValue(Dialog.PasswordBoxText);
                    break;

                case NORSANEX.DialogBoxData.Kind.PromptNewPasswordKind:
                    Data.promptTextSecondValue(Dialog.PasswordBoxText2);
                    Data.promptTextThirdValue(Dialog.PasswordBoxText3);
                    break;

                case NORSANEX.DialogBoxData.Kind.PromptChangePasswordKind:
                    Data.promptTextValue(Dialog.PasswordBoxText);
                    Data.promptTextSecondValue(Dialog.PasswordBoxText2);
                    Data.promptTextThirdValue(Dialog.PasswordBoxText3);
                    break;

                case NORSANEX.DialogBoxData.Kind.PromptTextLoginKind:
                    Data.promptTextValue(Dialog.LoginBoxUsername);
                    Data.promptTextSecondValue(Dialog.LoginBoxPassword);
                    break;
            }
            Answer?.Invoke();
        }

        private void CheckAutoDismissTimer(DialogBoxData data,
                                              DialogBoxWindow dialog)
        {
            // The dismiss check runs on a separate task, off the UI thread; the close itself is
            // sent back to the dialog's dispatcher because a WPF window may only be touched from
            // its own thread.
            new Task(() =>
            {
                var lockWasTaken = false;
                try
                {
                    // TryEnter without a timeout returns immediately; lockWasTaken records whether
                    // the lock was acquired, and only then is it released in finally.
                    System.Threading.Monitor.TryEnter(Lock, ref lockWasTaken);
                    if (lockWasTaken && data.canBeAutomaticallyDismissed())
                    {
                        dialog.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // Any exception thrown while closing is swallowed.
                                dialog.Close();
                            }
                            catch
                            {
                            }
                        }));
                    }
                }
                finally
                {
                    if (lockWasTaken)
                        System.Threading.Monitor.Exit(Lock);
                }
            }).Start();
        }

        private DialogKind DialogKindForData(DialogBoxData data)
        {
            // Styles outside the four listed cases keep Information.
            DialogKind kind = DialogKind.Information;
            switch (data.style())
            {
                case DialogBoxData.Style.WarningStyle:
                    kind = DialogKind.Warning;
                    break;

                case DialogBoxData.Style.CriticalStyle:
                    kind = DialogKind.Error;
                    break;

                case DialogBoxData.Style.InformationStyle:
                    kind = DialogKind.Information;
                    break;

                case DialogBoxData.Style.QuestionStyle:
                    kind = DialogKind.Question;
                    break;
            }
            return kind;
        }

        /// <summary>
        /// Ranks buttons in the order data.buttons() yields them: the first is Default, the last is
        /// Cancel, and the rest are Normal. With three buttons this gives Default, Normal, Cancel.
        /// With one button, rank 1 is both first and last; the first test wins, so it is Default.
        /// Each button keeps its key as its result id.
        /// </summary>
        private List<DialogButton> DialogButtonsForData(DialogBoxData data)
        {
            var dialogButtons = new List<DialogButton>();

            int rank = 0;
            foreach (var button in data.buttons())
            {
                rank++;
                var behavior = DialogButton.Behavior.Normal;
                if (rank == 1)
                    behavior = DialogButton.Behavior.Default;
                else if (rank == data.buttons().Count)
                    behavior = DialogButton.Behavior.Cancel;
                
                dialogButtons.Add(new DialogButton(button.Value, behavior, (int)button.Key));
            }
            return dialogButtons;
        }

        private DialogBoxWindow CreateDialog(
            DialogBoxData data)
        {
            // A null or empty checkbox text means no checkbox is shown and its value is never
            // written back.
            var checkboxText = data.checkBoxText();
            var hasCheckbox = !string.IsNullOrEmpty(checkboxText);

            var dialogKind = DialogKindForData(data);
            var dialogButtons = DialogButtonsForData(data);
            DialogResultDelegate dialogResult = (result, checkboxValue) =>
            {
                // A null result is reported as button 0.
                var selectedButton = (uint)(result.HasValue ? result.Value : 0);
                // Answered at the end of Show, once the entered texts are written back.
                Answer = () =>
                {
                    if (hasCheckbox)
                        data.checkBoxValue(checkboxValue);
                    data.clickedButton(selectedButton);
                };
            };

            DialogBoxWindow dialog;
            // Both constructors pass NoButton and add the buttons afterwards from dialogButtons;
            // only the checkbox arguments differ.
            if (hasCheckbox)
                dialog = new DialogBoxWindow(data.title(), data.messageText(), data.image(), dialogKind, DialogButtonsKind.NoButton, null, dialogResult, data.checkBoxText(), data.checkBoxValue());
            else
                dialog = new DialogBoxWindow(data.title(), data.messageText(), data.image(), dialogKind, DialogButtonsKind.NoButton, null, dialogResult, null, false);
            
            dialog.Bezel = data.bezel();
            // Gives screen readers the title and message together as the window's accessible name.
            AutomationProperties.SetName(dialog, data.title() + "\n" + data.messageText());

            // Each branch shows at most one of the text, password or login rows and fills its
            // fields from the data, showing null values as empty text.
            if (data.kind() == DialogBoxData.Kind.PromptTextStringKind)
            {
                dialog.TextBoxRowVisibility = Visibility.Visible;
                dialog.PasswordBoxRowVisibility = Visibility.Collapsed;
                dialog.LoginBoxRowVisibility = Visibility.Collapsed;
                dialog.TextBoxText = data.promptTextValue() ?? "";
            }
            else if (data.kind() == DialogBoxData.Kind.PromptTextPasswordKind)
            {
                dialog.TextBoxRowVisibility = Visibility.Collapsed;
                dialog.PasswordBoxRowVisibility = Visibility.Visible;
                dialog.LoginBoxRowVisibility = Visibility.Collapsed;
                dialog.PasswordStyle = DialogBoxWindow.PasswordBoxStyle.Default;
                dialog.PasswordBoxText = data.promptTextValue() ?? "";
                dialog.TextBoxRowVisibility = Visibility.Collapsed;
            }
            else if (data.kind() == DialogBoxData.Kind.PromptChangePasswordKind)
            {
                // Change Password
                dialog.TextBoxRowVisibility = Visibility.Collapsed;
                dialog.PasswordBoxRowVisibility = Visibility.Visible;
                dialog.LoginBoxRowVisibility = Visibility.Collapsed;
                dialog.PasswordStyle = DialogBoxWindow.PasswordBoxStyle.ChangePassword;
                dialog.PasswordBoxText = data.promptTextValue() ?? "";
                dialog.PasswordBoxText2 = data.promptTextSecondValue() ?? "";
                dialog.PasswordBoxText3 = data.promptTextThirdValue() ?? "";
            }
            else if (data.kind() == DialogBoxData.Kind.PromptNewPasswordKind)
            {
                // New Password
                dialog.TextBoxRowVisibility = Visibility.Collapsed;
                dialog.PasswordBoxRowVisibility = Visibility.Visible;
                dialog.LoginBoxRowVisibility = Visibility.Collapsed;
                dialog.PasswordStyle = DialogBoxWindow.PasswordBoxStyle.NewPassword;
                dialog.PasswordBoxText2 = data.promptTextSecondValue() ?? "";
                dialog.PasswordBoxText3 = data.promptTextThirdValue() ?? "";
            }
            else if (data.kind() == DialogBoxData.Kind.PromptTextLoginKind)
            {
                dialog.TextBoxRowVisibility = Visibility.Collapsed;
                dialog.PasswordBoxRowVisibility = Visibility.Collapsed;
                dialog.LoginBoxRowVisibility = Visibility.Visible;
                dialog.LoginBoxUsername = data.promptTextValue() ?? "";
                dialog.LoginBoxPassword = data.promptTextSecondValue() ?? "";
                // In the login layout the third prompt value is the username field's label, not
                // user input.
                dialog.LoginBoxUsernameLabel = data.promptTextThirdValue() ?? "";

                if (data.style() == DialogBoxData.Style.WarningStyle)
                {
                    try
                    {
                        // Uses the system warning icon for warning-style logins; if building the
                        // bitmap fails, the icon set by the constructor stays.
                        ImageSource image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        dialog.DialogIcon.Source = image;
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                dialog.TextBoxRowVisibility = Visibility.Collapsed;
                dialog.PasswordBoxRowVisibility = Visibility.Collapsed;
                dialog.LoginBoxRowVisibility = Visibility.Collapsed;
            }

            // Buttons are added in rank order, so the Default button comes first and the Cancel
            // button last.
            foreach (var button in dialogButtons)
                dialog.AddButton(button);
            return dialog;
        }

    }
}
