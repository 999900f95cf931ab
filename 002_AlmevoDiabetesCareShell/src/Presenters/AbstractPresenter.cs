using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Base of every presenter. The view wrapper exists from construction, so buttons can be added
    /// before the body is set; the body gets the presenter as its DataContext.
    /// </summary>
    public abstract class AbstractPresenter : IPresenter, INotifyPropertyChanged
    {
        private readonly Dictionary<string, KeyValuePair<int, string>> _statuses = new Dictionary<string, KeyValuePair<int, string>>();
        private int _statusVersion;

        protected AbstractPresenter(IApplicationContext applicationContext)
        {
            ApplicationContext = applicationContext;
            View = new PresenterView { ToolbarElements = new ToolbarElements() };
        }

        public IApplicationContext ApplicationContext { get; private set; }

        public PresenterView View { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the body and keeps the toolbar built so far.
        /// </summary>
        protected void SetView(Control body)
        {
            body.DataContext = this;
            View.Body = body;
        }

        /// <summary>
        /// Sets the body and the toolbar; a null toolbar leaves the screen without one.
        /// </summary>
        protected void SetView(Control body, ToolbarElements toolbarElements)
        {
            SetView(body);
            View.ToolbarElements = toolbarElements;
        }

        protected void AddButton(string label, string iconPath, ICommand command, bool hideWhenDisabled = false)
        {
            AddButton(label, iconPath, command, HorizontalAlignment.Left, hideWhenDisabled);
        }

        protected void AddButton(string label, string iconPath, ICommand command, HorizontalAlignment alignment, bool hideWhenDisabled)
        {
            View.ToolbarElements.Add(label, iconPath, command, alignment, hideWhenDisabled);
        }

        /// <summary>
        /// Adds a button that starts disabled when disabled is true, until EnableButton is called
        /// with its label.
        /// </summary>
        protected void AddButtonVirtual(string label, string iconPath, ICommand command, HorizontalAlignment alignment, bool hideWhenDisabled, bool disabled)
        {
            View.ToolbarElements.Add(label, iconPath, command, alignment, hideWhenDisabled).IsEnabled = !disabled;
        }

        protected void DisableButton(string label)
        {
            foreach (var button in View.ToolbarElements.Find(label))
                button.IsEnabled = false;
        }

        protected void EnableButton(string label)
        {
            foreach (var button in View.ToolbarElements.Find(label))
                button.IsEnabled = true;
        }

        /// <summary>
        /// The texts set by SetStatus, in key order, for the shell's status line.
        /// </summary>
        public string StatusText
        {
            get
            {
                lock (_statuses)
                    return string.Join("   ", _statuses.OrderBy(s => s.Key).Select(s => s.Value.Value).Where(t => !string.IsNullOrEmpty(t)));
            }
        }

        protected void SetStatus(string key, string text)
        {
            SetStatusVersion(key, text);
        }

        /// <summary>
        /// The text is removed after timeoutMs, unless the key has been set again meanwhile.
        /// </summary>
        protected void SetStatus(string key, string text, int timeoutMs)
        {
            var version = SetStatusVersion(key, text);
            Task.Delay(timeoutMs).ContinueWith(t =>
                {
                    lock (_statuses)
                    {
                        if (!_statuses.ContainsKey(key) || _statuses[key].Key != version)
                            return;
                        _statuses.Remove(key);
                    }
                    OnPropertyChanged("StatusText");
                });
        }

        private int SetStatusVersion(string key, string text)
        {
            int version;
            lock (_statuses)
            {
                version = ++_statusVersion;
                _statuses[key] = new KeyValuePair<int, string>(version, text);
            }
            OnPropertyChanged("StatusText");
            return version;
        }

        /// <summary>
        /// Makes the bindings read every property again.
        /// </summary>
        public virtual void Refresh()
        {
            OnPropertyChanged(string.Empty);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property the delegate reads from its argument, as in
        /// p => p.Name. The delegate is run on a recorder that notes the first member read; a
        /// delegate that reads none raises the change for all properties.
        /// </summary>
        public void OnPropertyChanged(Func<dynamic, object> property)
        {
            var recorder = new MemberNameRecorder();
            property(recorder);
            OnPropertyChanged(recorder.Name ?? string.Empty);
        }

        private class MemberNameRecorder : DynamicObject
        {
            public string Name { get; private set; }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                if (Name == null)
                    Name = binder.Name;
                result = null;
                return true;
            }
        }
    }
}
