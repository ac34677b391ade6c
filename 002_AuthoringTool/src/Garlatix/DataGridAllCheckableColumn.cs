using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Garlatix
{
    // シフト＋クリックとか非対応なので、色々使いにくい
    public class DataGridAllCheckableColumn : DataGridTemplateColumn
    {
        /// <summary>
        /// The header CheckBox is built from a template, so it is found by this per-instance Uid
        /// rather than held directly.
        /// </summary>
        private string _headerCheckBoxUid;
        /// <summary>
        /// Static, so a guard set by one column also silences cell and header handlers in every
        /// other column of this type.
        /// </summary>
        private static bool _checkedBySelf = false;

        public event EventHandler HeaderCheckStateChanged;
        public event EventHandler CellCheckStateChanged;

        private BindingBase _binding;
        public BindingBase Binding
        {
            get { return _binding; }
            set
            {
                if (_binding != value)
                {
                    _binding = value;
                    this.NotifyPropertyChanged("Binding");
                }
            }
        }

        private CheckBox _headerCheckBox;
        private CheckBox HeaderCheckBox
        {
            get
            {
                // Only a non-null lookup is cached, so the lookup repeats until the header has
                // been generated.
                if (_headerCheckBox == null)
                {
                    _headerCheckBox = this.DataGridOwner?.FindUid(_headerCheckBoxUid) as CheckBox;
                }
                return _headerCheckBox;
            }
        }

        private bool _isThreeState;

        public bool IsThreeState
        {
            get { return _isThreeState; }
            set
            {
                if (_isThreeState != value)
                {
                    _isThreeState = value;
                    this.NotifyPropertyChanged("IsThreeState");
                }
            }
        }

        private IEnumerable ItemsSource
        {
            get
            {
                return this.DataGridOwner?.ItemsSource;
            }
        }

        private int ItemsCount
        {
            get
            {
                return this.DataGridOwner?.Items.Count ?? 0;
            }
        }


        /// <summary>
        /// An indeterminate header reads as false unless the column is three-state.
        /// </summary>
        private bool? IsMasterChecked
        {
            get
            {
                var isChecked = HeaderCheckBox?.IsChecked;
                if (isChecked == null)
                {
                    return IsThreeState ? (bool?)null : false;
                }
                return isChecked;
            }

            set
            {
                if (HeaderCheckBox?.IsChecked != value)
                {
                    // Without three-state, null is stored as false. Setting IsChecked raises
                    // Checked or Unchecked, which reaches HeaderCheckedChange.
                    if (HeaderCheckBox != null)
                    {
                        HeaderCheckBox.IsChecked = IsThreeState ? value : value == true;
                    }
                    // When CellCheckedChanged drives this setter, only the header changes and
                    // items are left untouched.
                    if (_checkedBySelf)
                    {
                        return;
                    }
                    if (ItemsSource == null)
                    {
                        return;
                    }
                    if (value == null)
                    {
                        return;
                    }
                    bool isChecked = (bool)value;
                    _checkedBySelf = true;
                    foreach (var item in ItemsSource)
                    {
                        SetIsSelected(item, isChecked);
                    }
                    _checkedBySelf = false;
                    HeaderCheckStateChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public DataGridAllCheckableColumn()
        {
            // A fresh Uid lets several such columns in one grid find their own header.
            _headerCheckBoxUid = Guid.NewGuid().ToString();
            var fe = new FrameworkElementFactory(typeof(CheckBox));
            fe.SetValue(UIElement.UidProperty, _headerCheckBoxUid);
            fe.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            fe.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            // Handlers are attached through the template, so every header instance it produces
            // reports to this column.
            fe.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(HeaderCheckedChange));
            fe.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(HeaderCheckedChange));
            this.HeaderTemplate = new DataTemplate()
            {
                  VisualTree=fe 
            };

            var ds = new Style(typeof(DataGridColumnHeader));
            ds.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            this.HeaderStyle = ds;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var checkBox = new CheckBox()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            checkBox.Checked += new RoutedEventHandler(CellCheckedChanged);
            checkBox.Unchecked += new RoutedEventHandler(CellCheckedChanged);

            ApplyBinding(checkBox, CheckBox.IsCheckedProperty);

            // Run once per generated cell so the header reflects the data as rows are realized.
            CellCheckedChanged(this, new RoutedEventArgs());
            return checkBox;
        }

        private void ApplyBinding(DependencyObject target, DependencyProperty property)
        {
            if (Binding != null)
            {
                BindingOperations.SetBinding(target, property, Binding);
            }
            else
            {
                BindingOperations.ClearBinding(target, property);
            }
        }

        /// <summary>
        /// Uses only Binding.Path.Path as a property name directly on the item; any other
        /// BindingBase, or a missing property, reads false and writes nothing.
        /// </summary>
        private bool GetIsSelected(object item)
        {
            var b = Binding as System.Windows.Data.Binding;
            if (b != null)
            {
                var pi = item.GetType().GetProperty(b.Path.Path);
                return pi != null && (bool)pi.GetValue(item);
            }
            return false;
        }
        private void SetIsSelected(object item, bool value)
        {
            var b = Binding as System.Windows.Data.Binding;
            if (b != null)
            {
                var pi = item.GetType().GetProperty(b.Path.Path);
                if(pi != null)
                {
                    pi.SetValue(item, value);
                }
            }
        }

        private void HeaderCheckedChange(object sender, RoutedEventArgs e)
        {
            if (!_checkedBySelf)
            {
                if (ItemsSource != null)
                {
                    // An indeterminate header does not change the items.
                    if (IsMasterChecked != null)
                    {
                        //全部チェック、全部チェックはずすを押下時
                        _checkedBySelf = true;
                        foreach (var item in ItemsSource)
                        {
                            SetIsSelected(item, (bool)IsMasterChecked);
                        }
                        _checkedBySelf = false;
                    }
                }
            }
            HeaderCheckStateChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Recomputes the header from the items: all checked gives true, none false, some null.
        /// </summary>
        private void CellCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_checkedBySelf)
            {
                return;
            }

            bool? dynamicCheck = null;
            if (ItemsSource == null || ItemsCount == 0)
            {
                return;
            }

            if (ItemsCount > 0)
            {
                int checkIndex = 0;

                foreach (var item in ItemsSource)
                {
                    bool isSelected = GetIsSelected(item);
                    if (isSelected)
                    {
                        checkIndex++;
                    }
                }
                if (checkIndex == ItemsCount)
                {
                    dynamicCheck = true;
                }
                else if (checkIndex == 0)
                {
                    dynamicCheck = false;
                }
                else
                {
                    dynamicCheck = null;
                }
            }
            else
            {
                dynamicCheck = false;
            }

            var masterChecked = IsMasterChecked;
            if (masterChecked != dynamicCheck)
            {
                // The guard makes the setter update only the header, avoiding a loop back into the
                // items.
                _checkedBySelf = true;
                IsMasterChecked = dynamicCheck;
                _checkedBySelf = false;
            }

            CellCheckStateChanged?.Invoke(this, new EventArgs());
        }
    }
}
