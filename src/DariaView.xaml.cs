using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Ixtelin.Synapse3.Advanced.ViewModel;
using Ixtelin.Synapse3.Common;
using Unity;

namespace Ixtelin.Synapse3.Advanced
{
    public partial class DariaView : UserControl
    {
        readonly DariaVM viewModel;

        public DariaView(IUnityContainer container)
        {
            InitializeComponent();
            viewModel = new DariaVM(this, memoryIcon, container);
            DataContext = viewModel;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            UtilityFunctions.OpenResetWindow += (s, e) =>
            {
                if (new ResetWindow() { Owner = Window.GetWindow(this) }.ShowDialog() == true)
                {
                    viewModel.InitializeOBM();
                }
            };
            Loaded += (s, e) =>
            {
                viewModel.LoadNewMouseSensitivityStage();
                viewModel.LoadScrollWheelMode();
            };
            Unloaded += (s, e) => viewModel.Unload();
        }

        /// <summary>
        /// The service has finished every write by the time the view model raises these, so the
        /// busy indicator goes and the processed ids are cleared. After a change to the slots they
        /// are read again, which also enables the slots that were just written; after a new
        /// profile list, which may hold a new selection, the list shows the selected profile.
        /// Both run after the bindings have taken the new values.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UpdateBindings" || e.PropertyName == "GetProfileList")
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    customizeTabBusyAnimation.Visibility = Visibility.Hidden;
                    UtilityFunctions.OBMProcessingProfilesIds.Clear();
                    if (e.PropertyName == "UpdateBindings")
                    {
                        viewModel.InitializeOBM();
                    }
                    else
                    {
                        profileList.GetBindingExpression(Selector.SelectedItemProperty).UpdateTarget();
                    }
                }));
            }
        }

        /* Enter renames the selected profile to the text; Escape leaves it as it is */
        private void RenameBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                viewModel.IsEscapeKey = true;
            }
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                viewModel.EditProfileCommand.Execute(renameBox.Text);
                renameBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
        }
    }
}
