/*
 * Shortcuts that build a GeneralDialogViewModel for an error and pass it to IDialogs.Show, filling
 * in the default button text.
 */
using System;
using System.Linq.Expressions;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.Dialogs
{
    public static class DialogsExtensions
    {
        /// <summary>
        /// The description appears only when an exception is given: the shared error template
        /// formatted with the exception message. Without an exception the dialog has a title and a
        /// button only. The help phrase is always shown, and the exception is kept for the dialog's
        /// log text.
        /// </summary>
        public static void ShowErrorDefaultDescription(
            this IDialogs dialogs,
            Expression<Func<string>> title, object[] titleStringFormatParams = null,
            Exception ex = null,
            bool hasSensitiveData = false)
        {
            dialogs.Show(new GeneralDialogViewModel(
                title: title, titleStringFormatParams: titleStringFormatParams,
                description: ex != null ? () => Texts.DialogErrorDescriptionTemplate : (Expression<Func<string>>) null,
                descriptionStringFormatParams: ex != null ? new object[] {ex.Message} : null,
                primaryButtonText: () => Texts.DialogsDefaultButtonText,
                ex: ex,
                isGetHelpPhraseVisible: true,
                hasSensitiveData: hasSensitiveData));
        }

        public static void ShowError(
            this IDialogs dialogs,
            Expression<Func<string>> title, object[] titleStringFormatParams = null,
            Expression<Func<string>> description = null, object[] descriptionStringFormatParams = null,
            Expression<Func<string>> buttonText = null,
            bool hasSensitiveData = false, bool isAlternativeButtonLayout = false)
        {
            // A null buttonText falls back to the default button caption; the description and its
            // format parameters pass through unchanged.
            dialogs.Show(new GeneralDialogViewModel(
                    title: title, titleStringFormatParams: titleStringFormatParams,
                    description: description, descriptionStringFormatParams: descriptionStringFormatParams,
                    primaryButtonText: buttonText ?? (() => Texts.DialogsDefaultButtonText),
                    hasSensitiveData: hasSensitiveData, isAlternativeButtonLayout: isAlternativeButtonLayout
                    ));
        }
    }
}
