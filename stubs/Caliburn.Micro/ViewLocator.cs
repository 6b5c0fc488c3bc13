// Stand-in for Caliburn.Micro 1.x: the view locator and the name conventions that bind a view to
// its view model. A view model X.ViewModels.Y.FooViewModel has the view X.Views.Y.FooView
// (X.FooViewModel has X.FooView). In the view, an element named like a view-model method runs
// it when clicked; one named like a property shows it: a ContentControl shows the property's
// view model through its own view, a list shows its items (and its Selected/Current/Active
// item), a text box, text block or check box shows its value.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        private static readonly ConditionalWeakTable<object, UIElement> Views = new ConditionalWeakTable<object, UIElement>();

        public static Func<Type, DependencyObject, object, Type> LocateTypeForModelType = (modelType, displayLocation, context) =>
        {
            var name = modelType.FullName.Replace(".ViewModels.", ".Views.");
            if (name.EndsWith("ViewModel"))
                name = name.Substring(0, name.Length - "Model".Length);
            return AssemblySource.Instance.Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        };

        /// <summary>
        /// The view of a view model: the one it had before, an exported instance of the view type,
        /// or a new one.
        /// </summary>
        internal static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            UIElement view;
            if (Views.TryGetValue(model, out view))
                return view;

            var viewType = LocateTypeForModelType(model.GetType(), displayLocation, context);
            if (viewType == null)
                return new TextBlock { Text = "Cannot find a view for " + model.GetType() };

            view = IoC.GetAllInstances(viewType).FirstOrDefault() as UIElement ?? (UIElement)Activator.CreateInstance(viewType);
            Views.Add(model, view);
            return view;
        }
    }

    internal static class ViewModelBinder
    {
        private const BindingFlags Public = BindingFlags.Public | BindingFlags.Instance;

        public static void Bind(object model, FrameworkElement view)
        {
            if (view.DataContext == model)
                return;

            view.DataContext = model;
            foreach (var element in NamedElements(view, view))
                BindElement(model, element);
        }

        /// <summary>
        /// The named elements of a view and of its context menus, without those of nested views.
        /// </summary>
        private static IEnumerable<FrameworkElement> NamedElements(DependencyObject root, DependencyObject element)
        {
            var frameworkElement = element as FrameworkElement;
            if (frameworkElement != null)
            {
                if (element != root && (element is UserControl || element is Window))
                    yield break;
                if (!string.IsNullOrEmpty(frameworkElement.Name))
                    yield return frameworkElement;
                if (frameworkElement.ContextMenu != null)
                    foreach (var child in NamedElements(root, frameworkElement.ContextMenu))
                        yield return child;
            }

            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
                foreach (var named in NamedElements(root, child))
                    yield return named;
        }

        private static void BindElement(object model, FrameworkElement element)
        {
            var method = model.GetType().GetMethods(Public).FirstOrDefault(m => m.Name == element.Name && m.GetParameters().Length <= 1);
            if (method != null)
            {
                RoutedEventHandler run = (sender, e) => Invoke(model, method, element);
                if (element is ButtonBase)
                    ((ButtonBase)element).Click += run;
                else if (element is MenuItem)
                    ((MenuItem)element).Click += run;
                return;
            }

            var property = model.GetType().GetProperty(element.Name, Public);
            if (property == null)
                return;

            if (element is ContentControl && !(element is ButtonBase))
                Compose(model, property, (ContentControl)element);
            else if (element is ItemsControl)
            {
                element.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(property.Name));
                var selected = SelectedItemProperty(model.GetType(), property.Name);
                if (element is Selector && selected != null)
                    element.SetBinding(Selector.SelectedItemProperty, new Binding(selected) { Mode = BindingMode.TwoWay });
            }
            else if (element is TextBox)
                element.SetBinding(TextBox.TextProperty, new Binding(property.Name) { Mode = property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            else if (element is TextBlock)
                element.SetBinding(TextBlock.TextProperty, new Binding(property.Name) { Mode = BindingMode.OneWay });
            else if (element is ToggleButton)
                element.SetBinding(ToggleButton.IsCheckedProperty, new Binding(property.Name) { Mode = property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay });
        }

        private static void Invoke(object model, MethodInfo method, FrameworkElement element)
        {
            var parameters = method.GetParameters();
            if (parameters.Length == 0)
                method.Invoke(model, null);
            else if (parameters[0].ParameterType == typeof(ActionExecutionContext))
                method.Invoke(model, new object[] { new ActionExecutionContext { Source = element } });
            else
                method.Invoke(model, new[] { element.DataContext });
        }

        /// <summary>
        /// Shows the property's value in the content control: a view model through its view, and
        /// anything else as it is; the control follows the property's changes.
        /// </summary>
        private static void Compose(object model, PropertyInfo property, ContentControl control)
        {
            Action show = () =>
            {
                var value = property.GetValue(model, null);
                if (value == null || value is UIElement || value is string || value.GetType().IsValueType)
                {
                    control.Content = value;
                    return;
                }

                var view = ViewLocator.LocateForModel(value, control, null) as FrameworkElement;
                if (view != null)
                    Bind(value, view);
                control.Content = view;
            };
            show();

            var notifier = model as INotifyPropertyChanged;
            if (notifier != null)
                notifier.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == property.Name)
                        show();
                };
        }

        /// <summary>
        /// Selected, Current or Active with the singular of a list's name (Regions gives
        /// SelectedRegion, Countries SelectedCountry).
        /// </summary>
        private static string SelectedItemProperty(Type modelType, string listName)
        {
            var singular = listName.EndsWith("ies") ? listName.Substring(0, listName.Length - 3) + "y"
                : listName.EndsWith("s") ? listName.Substring(0, listName.Length - 1) : listName;
            return new[] { "Selected", "Current", "Active" }.Select(prefix => prefix + singular)
                .FirstOrDefault(name => modelType.GetProperty(name, Public) != null);
        }
    }
}
