/*
 * A settings window that builds its option tabs by reflection over GlobalOptions.Instance and
 * writes edited values back on OK. Each GlobalOptions property carrying a DescriptionAttribute
 * becomes a tab. Each described property of that group object becomes a control: a CheckBox for
 * bool, a label with a ComboBox for enums, and a label with an IntegerUpDown for int. Controls are
 * tagged with their property name. ButtonOk_Click matches tabs to groups by header text and
 * controls to properties by tag, then saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorraRex
{
    public partial class Settings : Window
    {
        /// <summary>
        /// Pairs an enum value with the text shown for it in a ComboBox.
        /// </summary>
        public class EnumValue
        {
            public object Value { set; get; }
            public string Text { set; get; }

            /// <summary>
            /// Returns an empty list for non-enum types. Enum.GetNames and Enum.GetValues return
            /// members in the same order, so index i pairs a name with its value. A
            /// DescriptionAttribute on a member replaces its name as the display text.
            /// </summary>
            public static List<EnumValue> GetEnums(Type type)
            {
                if (type.IsEnum == false) { return new List<EnumValue>(); }

                List<EnumValue> retval = new List<EnumValue>();
                Array ev = Enum.GetValues(type);
                string[] en = Enum.GetNames(type);
                for (int i = 0; i < en.Length; i++)
                {
                    EnumValue val = new EnumValue()
                    {
                        Text = en[i],
                        Value = ev.GetValue(i)
                    };
                    // GetMember can return several members, so the one declared on the enum type
                    // itself is used.
                    DescriptionAttribute at = type.GetMember(en[i]).FirstOrDefault(m => m.DeclaringType == type).GetCustomAttribute(typeof(DescriptionAttribute), false) as DescriptionAttribute;
                    if (at != null) { val.Text = at.Description; }
                    retval.Add(val);
                }
                return retval;
            }

            public override string ToString()
            {
                // The ComboBox has no display path set, so it shows each item through this
                // ToString.
                return Text;
            }
        }

        public Settings()
        {
            InitializeComponent();

            cfgFile.Text = GlobalOptions.Instance.Filename;

            foreach (PropertyInfo pi in GlobalOptions.Instance.GetType().GetProperties())
            {
                DescriptionAttribute name = pi.GetCustomAttribute(typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (name != null)
                {
                    TabItem tab = new TabItem()
                    {
                        Header = name.Description
                    };
                    StackPanel panel = new StackPanel();
                    tab.Content = panel;

                    object Option = pi.GetValue(GlobalOptions.Instance);
                    foreach(PropertyInfo option in Option.GetType().GetProperties())
                    {
                        DescriptionAttribute optname = option.GetCustomAttribute(typeof(DescriptionAttribute)) as DescriptionAttribute;
                        if (optname != null)
                        {
                            // Properties of any type other than bool, enum or int get no control
                            // and are never written back.
                            if (option.PropertyType == typeof(bool))
                            {
                                CheckBox cb = new CheckBox()
                                {
                                    Content = new TextBlock() { Text = optname.Description, TextWrapping = TextWrapping.Wrap },
                                    IsChecked = (bool)option.GetValue(Option),
                                    Tag = option.Name,
                                    Margin = new Thickness(2.0)
                                };
                                panel.Children.Add(cb);
                            }

                            if (option.PropertyType.IsEnum)
                            {
                                StackPanel spanel = new StackPanel()
                                {
                                    Orientation = Orientation.Horizontal,
                                    Tag = option.Name,
                                    Margin = new Thickness(2.0)
                                };

                                // Only OptionAutoUpdate gets an extra image placed in front, which
                                // gives its panel three children instead of two.
                                if (option.PropertyType == typeof(OptionAutoUpdate))
                                {
                                    spanel.Children.Add(new Image()
                                    {
                                        Width = 30,
                                        Height = 20,
                                        Source = new BitmapImage(new Uri("pack://application:,,,/examU;component/Resources/pro.png")),
                                        Stretch = Stretch.Uniform,
                                        StretchDirection = StretchDirection.Both,
                                        HorizontalAlignment = HorizontalAlignment.Stretch,
                                        VerticalAlignment = VerticalAlignment.Center,
                                    });
                                }

                                spanel.Children.Add(new TextBlock()
                                {
                                    Text = optname.Description + ": ",
                                    TextWrapping = TextWrapping.NoWrap,
                                    VerticalAlignment = VerticalAlignment.Center
                                });

                                ComboBox values = new ComboBox()
                                {
                                    ItemsSource = EnumValue.GetEnums(option.PropertyType),
                                    SelectedIndex = 0
                                };

                                // Unboxing to int requires an int-backed enum. When no item
                                // matches, the selection stays at index 0.
                                int current = (int)option.GetValue(Option);
                                for (int i = 0; i < values.Items.Count; i++)
                                {
                                    if ((int)((EnumValue)values.Items[i]).Value == current)
                                    {
                                        values.SelectedIndex = i;
                                        break;
                                    }
                                }

                                if (option.PropertyType == typeof(OptionAutoUpdate))
                                {
                                    // Any choice other than the first item shows an information
                                    // message, opens a web page and resets the selection to 0.
                                    // That reset raises SelectionChanged again with index 0, which
                                    // does nothing.
                                    values.SelectionChanged += (object sender, SelectionChangedEventArgs e) =>
                                    {
                                        if(((ComboBox)sender).SelectedIndex != 0)
                                        {
                                            MessageBox.Show("This feature is only available in the Pro version.\n\nYou must regularly check yourself if there is a current version of the tool. An automated update is only available in the Pro version.", "Feature not available", MessageBoxButton.OK, MessageBoxImage.Information);
                                            Process.Start("https://product.example");
                                            ((ComboBox)sender).SelectedIndex = 0;
                                        }
                                    };
                                }

                                spanel.Children.Add(values);

                                panel.Children.Add(spanel);
                            }

                            if (option.PropertyType == typeof(int))
                            {
                                StackPanel spanel = new StackPanel()
                                {
                                    Orientation = Orientation.Horizontal,
                                    Tag = option.Name,
                                    Margin = new Thickness(2.0)
                                };

                                spanel.Children.Add(new TextBlock()
                                {
                                    Text = optname.Description + ": ",
                                    TextWrapping = TextWrapping.NoWrap,
                                    VerticalAlignment = VerticalAlignment.Center
                                });

                                // The 0–100 default range is replaced by RangeAttribute bounds
                                // when present; for example, [Range(1, 10)] gives 1–10. The
                                // unboxing casts need a RangeAttribute built with int bounds.
                                IntegerUpDown value = new IntegerUpDown()
                                {
                                    Value = (int)option.GetValue(Option),
                                    Minimum = 0,
                                    Maximum = 100
                                };

                                RangeAttribute range = option.GetCustomAttribute(typeof(RangeAttribute)) as RangeAttribute;
                                if (range != null)
                                {
                                    value.Minimum = (int)range.Minimum;
                                    value.Maximum = (int)range.Maximum;
                                }

                                spanel.Children.Add(value);

                                panel.Children.Add(spanel);
                            }
                        }
                    }

                    // Inserting at 0 puts each new tab ahead of the earlier ones, so the tabs
                    // appear in reverse of the order GetProperties returned, before any tabs
                    // already in optTabs.
                    optTabs.Items.Insert(0, tab);
                }
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // The loop stops before the last tab item, so that tab is never read.
            for (int i = 0; i < optTabs.Items.Count - 1; i++)
            {
                TabItem tab = (TabItem)optTabs.Items[i];
                StackPanel spanel = (StackPanel)tab.Content;

                foreach(PropertyInfo pi in GlobalOptions.Instance.GetType().GetProperties())
                {
                    DescriptionAttribute name = pi.GetCustomAttribute(typeof(DescriptionAttribute)) as DescriptionAttribute;
                    // A tab is matched to its option group by comparing its header with the
                    // group's description text.
                    if (name != null && tab.Header as string == name.Description)
                    {
                        object Option = pi.GetValue(GlobalOptions.Instance);
                        PropertyInfo[] optsprops = Option.GetType().GetProperties();

                        foreach(object obj in spanel.Children)
                        {
                            // The type test is exact, so only controls created as plain CheckBox
                            // or StackPanel are read.
                            if(obj.GetType() == typeof(CheckBox))
                            {
                                string tag = ((CheckBox)obj).Tag as string;
                                foreach(PropertyInfo opt in optsprops)
                                {
                                    // IsChecked == true turns an indeterminate (null) check state
                                    // into false.
                                    if(opt.GetCustomAttribute(typeof(DescriptionAttribute)) != null && opt.Name == tag) { opt.SetValue(Option, ((CheckBox)obj).IsChecked == true); break; }
                                }
                            }
                            if(obj.GetType() == typeof(StackPanel))
                            {
                                StackPanel sp = (StackPanel)obj;
                                string tag = sp.Tag as string;
                                // Only panels holding exactly two children, a label and an editor,
                                // are read back; the OptionAutoUpdate panel with its image holds
                                // three and is skipped.
                                if (sp.Children.Count == 2 && sp.Children[1].GetType() == typeof(ComboBox))
                                {
                                    ComboBox cb = (ComboBox)sp.Children[1];
                                    foreach (PropertyInfo opt in optsprops)
                                    {
                                        // With no value path set, SelectedValue is the selected
                                        // EnumValue object itself, whose Value is written to the
                                        // property.
                                        if (opt.GetCustomAttribute(typeof(DescriptionAttribute)) != null && opt.Name == tag) { EnumValue ev = (EnumValue)cb.SelectedValue; opt.SetValue(Option, ev.Value); break; }
                                    }
                                }
                                if (sp.Children.Count == 2 && sp.Children[1].GetType() == typeof(IntegerUpDown))
                                {
                                    IntegerUpDown nb = (IntegerUpDown)sp.Children[1];
                                    foreach (PropertyInfo opt in optsprops)
                                    {
                                        if (opt.GetCustomAttribute(typeof(DescriptionAttribute)) != null && opt.Name == tag) { opt.SetValue(Option, nb.Value); break; }
                                    }
                                }
                            }
                        }

                        // After the matching group is written, no other group is tried for this
                        // tab.
                        break;
                    }
                }
            }

            // All option groups are saved together, and the dialog then reports success to the
            // caller of ShowDialog.
            GlobalOptions.Instance.Save();
            DialogResult = true;
            Close();
        }

        private void ButtonFiles_Click(object sender, RoutedEventArgs e)
        {
            // Opens the config files window modally; its result is not used.
            ConfigFiles files = new ConfigFiles();
            files.ShowDialog();
        }
    }
}
