/*
 * Extends the banner item with up to two buttons, each a label paired with an Action; subclasses
 * assign them through protected setters, while any caller can read and invoke them.
 */
using System;

namespace LanteLor.State
{
    public abstract class ErrorBannerButtonInteractionItem : ErrorBannerItem
    {
        private string _primaryButtonText;
        public string PrimaryButtonText { get => _primaryButtonText; protected set => _primaryButtonText = value; }
        /// <summary>
        /// Defaults to null, so callers must check before invoking when a subclass sets no handler.
        /// </summary>
        private Action _primaryButtonClick = null;
        public Action PrimaryButtonClick { get => _primaryButtonClick; protected set => _primaryButtonClick = value; }
        private string _secondaryButtonText;
        public string SecondaryButtonText { get => _secondaryButtonText; protected set => _secondaryButtonText = value; }
        private Action _secondaryButtonClick = null;
        public Action SecondaryButtonClick { get => _secondaryButtonClick; protected set => _secondaryButtonClick = value; }
    }
}
