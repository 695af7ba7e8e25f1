/*
 * Wraps one statement for a side-by-side diff view and picks its styling from its diff status. A
 * placeholder row stands in for a statement that is absent on one side: it draws transparent,
 * cannot be selected, and is never struck through or multiline. Removed statements show red with
 * strikethrough, added ones blue, and all others black.
 */
using System.Windows;
using System.Windows.Media;
using Caliburn.Core;
using SolsaVels.Profiler.Client.Services;

namespace SolsaVels.Profiler.Client.Model
{
    public class DiffStatement : PropertyChangedBase
    {
        private readonly IStatementModel _model;
        private readonly DiffStatus _status;
        private readonly bool _isPlaceholder;
        private bool _isSelected;

        public DiffStatement(IStatementModel model, DiffStatus status, bool isPlaceholder)
        {
            _model = model;
            _status = status;
            _isPlaceholder = isPlaceholder;
        }

        public bool ShowAsMultiline
        {
            // Multiline only when the short text contains a newline; a placeholder short-circuits
            // before _model is read.
            get { return !_isPlaceholder && _model.ShortText.Contains("\n"); }
        }

        public TextDecorationCollection Decorations
        {
            get
            {
                if (!_isPlaceholder && _status == DiffStatus.Removed)
                    return TextDecorations.Strikethrough;
                return null;
            }
        }

        public Brush Foreground
        {
            get
            {
                // The placeholder check comes first, so its transparent brush wins over any status
                // colour.
                if (_isPlaceholder)
                    return Brushes.Transparent;
                if (_status == DiffStatus.Removed)
                    return Brushes.Red;
                if (_status == DiffStatus.Added)
                    return Brushes.Blue;
                return Brushes.Black;
            }
        }

        public bool CanSelect
        {
            get { return !_isPlaceholder; }
        }

        public string ShortText
        {
            get { return _model.ShortText; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange("IsSelected");
            }
        }

        public string Text
        {
            get { return _model.Text; }
        }
    }
}
