/*
 * Setting window for picking one range from a list of menu items grouped by module, and for
 * switching a range-selection mode. A host or binding supplies the module list through
 * MenuItemList and reads the mode back from CurrentRangeSelectionMode. Both commands take a string
 * parameter. SelectItem checks the items that match the parameter, unchecks the others and copies
 * the matched index and text into CurrentSelectRange. EditRangeSelectionMode turns a mode name
 * into an enum value.
 */
using CommunityToolkit.Mvvm.Input;
using Framework;
using IXVOTRA.Common.Enum;
using IXVOTRA.UI.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// AutoStepSelectRangeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AutoStepSelectRangeWindow : SettingWindow
    {
        /// <summary>
        /// The default collection is created once in the metadata, so every window of this type
        /// that never sets MenuItemList shares that same empty instance.
        /// </summary>
        public static readonly DependencyProperty MenuItemListProperty = DependencyProperty.Register("MenuItemList", typeof(ObservableCollection<ModuleMenuItem>), typeof(AutoStepSelectRangeWindow),
                                                                         new PropertyMetadata(new ObservableCollection<ModuleMenuItem>()));

        public static readonly DependencyProperty CurrentRangeSelectionModeProperty = DependencyProperty.Register("CurrentRangeSelectionMode", typeof(RangeSelectionMode), typeof(AutoStepSelectRangeWindow),
                                                                                      new PropertyMetadata(RangeSelectionMode.Auto));

        public ObservableCollection<ModuleMenuItem> MenuItemList
        {
            get { return (ObservableCollection<ModuleMenuItem>)GetValue(MenuItemListProperty);  }
            set { SetValue(MenuItemListProperty, value); }
        }

        public RangeSelectionMode CurrentRangeSelectionMode
        {
            get { return (RangeSelectionMode)GetValue(CurrentRangeSelectionModeProperty); }
            set { SetValue(CurrentRangeSelectionModeProperty, value); }
        }

        public ICommand SelectItemCommand { get; private set; }

        public ICommand EditRangeSelectionModeCommand { get; private set; }

        /// <summary>
        /// 当前选择的段
        /// </summary>
        public StepRangeInfo CurrentSelectRange;

        public AutoStepSelectRangeWindow() : base(false)
        {
            InitializeComponent();

            SelectItemCommand = new RelayCommand<string>(SelectItem);

            EditRangeSelectionModeCommand = new RelayCommand<string>(EditRangeSelectionMode);

            _ViewModel = new AutoStepSelectRangeViewModel();
        }

        /// <summary>
        /// 选择菜单实现单选
        /// </summary>
        /// <param name="tagIndex"></param>
        private void SelectItem(string tagIndex)
        {
            // int.Parse throws on a non-numeric tag before any item is changed. Matching then uses
            // the raw string: "02" parses to 2 but matches only an item whose CommandParameter is
            // exactly "02".
            int nIndex = int.Parse(tagIndex);
            foreach(ModuleMenuItem moduleMenuItem in MenuItemList)
            {
                foreach (RangeMenuItem rangeMenuItem in moduleMenuItem.RangeList)
                {
                    // If several items share the same parameter, each is checked, and the last one
                    // visited in module order supplies the range text.
                    if(string.Equals(rangeMenuItem.CommandParameter, tagIndex))
                    {
                        rangeMenuItem.IsChecked = true;
                        CurrentSelectRange.RangeIndex = nIndex;
                        CurrentSelectRange.RangeText = rangeMenuItem.Range;
                    }
                    else
                        rangeMenuItem.IsChecked = false;
                }
            }    
        }

        private void EditRangeSelectionMode(string strMode)
        {
            // Enum.Parse here is case-sensitive and throws on an unknown name. A numeric string
            // such as "7" is accepted as that underlying value even when no member has it.
            CurrentRangeSelectionMode = (RangeSelectionMode)System.Enum.Parse(typeof(RangeSelectionMode), strMode);
        }
    }
}
