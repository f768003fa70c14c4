/*
 * View model for a general message dialog. The title, description and button captions are resolved
 * from expressions once, in the constructor, and the names of the members those expressions read
 * are kept as phrase codes for logging. The buttons close the screen with true or false, that
 * result is stored, and once closing is allowed the matching async action runs. Equality is by
 * displayed text and two flags, which is what the duplicate check in Dialogs relies on. ToString
 * gives a log text made of phrase codes, format parameters and the answer.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace LorbeRel.Teams.Dialogs
{
    public class GeneralDialogViewModel : Screen
    {
        private readonly Exception _exception;
        private readonly Func<Task> _primaryButtonAction;
        private readonly Func<Task> _secondaryButtonAction;
        private readonly Func<Task> _closeAction;
        private readonly string _titlePhraseCode;
        private readonly object[] _titlePhraseParams;
        private readonly string _descriptionPhraseCode;
        private readonly object[] _descriptionPhraseParams;
        private readonly string _primaryButtonPhraseCode;
        private readonly string _secondaryButtonPhraseCode;
        private readonly bool _hasSensitiveData;
        /// <summary>
        /// Null until a close is requested. True means the primary button, false the secondary one,
        /// and null a close without a button, shown as X in ToString.
        /// </summary>
        private bool? _dialogResult;

        public GeneralDialogViewModel(
            Expression<Func<string>> title, object[] titleStringFormatParams = null,            
            Expression<Func<string>> description = null, object[] descriptionStringFormatParams = null, 
            Expression<Func<string>> primaryButtonText = null,
            Expression<Func<string>> secondaryButtonText = null,
            Func<Task> primaryButtonAction = null,
            Func<Task> secondaryButtonAction = null,
            Func<Task> closeAction = null,
            Exception ex = null, bool isCloseButtonHidden = false, bool isGetHelpPhraseVisible = false, bool hasSensitiveData = false,
            bool isAlternativeButtonLayout = false)
        {
            // Text goes through string.Format only when parameters exist, so a text with literal
            // braces and no parameters is shown as is. With parameters, for example a template
            // containing {0} and the array { "x" }, the placeholder becomes x. The title
            // expression is compiled unconditionally, so a null title throws here.
            _titlePhraseParams = titleStringFormatParams ?? new object[0];
            MessageTitle = _titlePhraseParams.Length == 0
                ? title.Compile()()
                : string.Format(title.Compile()(), _titlePhraseParams);

            _descriptionPhraseParams = descriptionStringFormatParams ?? new object[0];
            if (description != null)
            {
                Description = _descriptionPhraseParams.Length == 0
                    ? description.Compile()()
                    : string.Format(description.Compile()(), _descriptionPhraseParams);
            }

            if (primaryButtonText != null)
            {
                PrimaryButtonText = primaryButtonText.Compile()();
            }

            if (secondaryButtonText != null)
            {
                SecondaryButtonText = secondaryButtonText.Compile()();
            }

            _primaryButtonAction = primaryButtonAction;
            _secondaryButtonAction = secondaryButtonAction;
            _closeAction = closeAction;
            _exception = ex;

            IsCloseButtonHidden = isCloseButtonHidden;
            IsGetHelpPhraseVisible = isGetHelpPhraseVisible;
            IsAlternativeButtonLayout = isAlternativeButtonLayout;

            _titlePhraseCode = GetPropertyName(title);
            _descriptionPhraseCode = GetPropertyName(description);
            _primaryButtonPhraseCode = GetPropertyName(primaryButtonText);
            _secondaryButtonPhraseCode = GetPropertyName(secondaryButtonText);
            _hasSensitiveData = hasSensitiveData;
        }

        public string MessageTitle { get; }
        public string Description { get; }
        public string PrimaryButtonText { get; }
        public string SecondaryButtonText { get; }
        public bool IsCloseButtonHidden { get; }
        public bool IsGetHelpPhraseVisible { get; }
        public bool IsAlternativeButtonLayout { get; }

        public void PrimaryAction()
        {
            TryClose(true);
        }

        public void SecondaryAction()
        {
            TryClose(false);
        }

        public override void TryClose(bool? dialogResult = default(bool?))
        {
            _dialogResult = dialogResult;
            base.TryClose(dialogResult);
        }

        /// <summary>
        /// The callback is reported before the action runs, so the close goes ahead without waiting
        /// for it; the action is then awaited inside an async lambda. Trace: with result true, no
        /// primary action and a close action set, both button branches are skipped and the close
        /// action runs. So the close action is the fallback whenever the chosen button has no
        /// action.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            base.CanClose(async (canClose) =>
            {
                callback(canClose);

                if (canClose)
                {
                    if (_dialogResult == true && _primaryButtonAction != null)
                    {
                        await _primaryButtonAction.Invoke();
                    }
                    else if (_dialogResult == false && _secondaryButtonAction != null)
                    {
                        await _secondaryButtonAction.Invoke();
                    }
                    else if (_closeAction != null)
                    {
                        await _closeAction.Invoke();
                    }
                }
            });
        }

        /// <summary>
        /// Combines the same six members that Equals compares; IsAlternativeButtonLayout and the
        /// actions are left out of both.
        /// </summary>
        public override int GetHashCode()
        {
            return (MessageTitle?.GetHashCode() ?? 0) ^ (Description?.GetHashCode() ?? 0) ^ (PrimaryButtonText?.GetHashCode() ?? 0)
                                  ^ (SecondaryButtonText?.GetHashCode() ?? 0) ^ IsCloseButtonHidden.GetHashCode()
                                  ^ IsGetHelpPhraseVisible.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is GeneralDialogViewModel other && other.MessageTitle == MessageTitle && other.Description == Description
                                                       && other.PrimaryButtonText == PrimaryButtonText
                                                       && other.SecondaryButtonText == SecondaryButtonText
                                                       && other.IsCloseButtonHidden == IsCloseButtonHidden
                                                       && other.IsGetHelpPhraseVisible == IsGetHelpPhraseVisible;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // With hasSensitiveData, the format parameters of both title and description are
            // replaced by ***. The exception text below is added either way.
            sb.AppendLine($"Title: {_titlePhraseCode}({(_hasSensitiveData ? "***" : string.Join(", ", _titlePhraseParams))})");

            if (!string.IsNullOrEmpty(_descriptionPhraseCode))
            {
                sb.AppendLine($"-->Description: {_descriptionPhraseCode}({(_hasSensitiveData ? "***" : string.Join(", ", _descriptionPhraseParams))})");
            }
            
            // The answer is the phrase code of the pressed button, or X when no result was set.
            var answer = _dialogResult.HasValue
                ? (_dialogResult.Value ? _primaryButtonPhraseCode : _secondaryButtonPhraseCode)
                : "X";

            sb.AppendLine($"-->Answer: {answer}");

            if (_exception != null)
            {
                sb.AppendLine(_exception.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the member name for a body like () =&gt; Texts.Some and the method name for a
        /// call body. Otherwise it returns the lambda's Name or "NULL", which is also the result
        /// for a null expression.
        /// </summary>
        private string GetPropertyName(Expression<Func<string>> expression)
        {
            var exp = expression?.Body;

            if (exp is MemberExpression member)
            {
                return member.Member.Name;
            }

            if (exp is MethodCallExpression methodCall)
            {
                return methodCall.Method.Name;
            }

            return expression?.Name ?? "NULL";
        }
    }
}
