// Stand-in for the drag-and-drop library that the view model's IDropTarget comes from: attached
// properties that make an items control a drag source or a drop target, built on WPF's own drag
// and drop, handing the drop target's DragOver and Drop to the view's drop handler.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LightingStudio.WPF.DragDrop
{
    public interface IDropInfo
    {
        object Data { get; }
        object TargetItem { get; }
        DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public object TargetItem { get; set; }
        public DragDropEffects Effects { get; set; }
    }

    public static class DragDrop
    {
        static readonly string DataFormat = typeof(DragDrop).FullName;
        static Point dragStart;
        static object dragItem;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(DependencyObject element) { return (bool)element.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(DependencyObject element, bool value) { element.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(DependencyObject element) { return (bool)element.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(DependencyObject element, bool value) { element.SetValue(IsDropTargetProperty, value); }
        public static IDropTarget GetDropHandler(DependencyObject element) { return (IDropTarget)element.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(DependencyObject element, IDropTarget value) { element.SetValue(DropHandlerProperty, value); }

        static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_MouseDown;
            element.PreviewMouseMove -= DragSource_MouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_MouseDown;
                element.PreviewMouseMove += DragSource_MouseMove;
            }
        }

        static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragOver -= DropTarget_DragOver;
            element.Drop -= DropTarget_Drop;
            if ((bool)e.NewValue)
            {
                element.DragOver += DropTarget_DragOver;
                element.Drop += DropTarget_Drop;
            }
        }

        /* The data of the item container of the items control that holds the element, or null */
        static object ItemUnder(object itemsControl, object element)
        {
            FrameworkElement container = ItemsControl.ContainerFromElement(itemsControl as ItemsControl, element as DependencyObject) as FrameworkElement;
            return container == null ? null : container.DataContext;
        }

        static void DragSource_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(null);
            dragItem = ItemUnder(sender, e.OriginalSource);
        }

        static void DragSource_MouseMove(object sender, MouseEventArgs e)
        {
            Vector moved = e.GetPosition(null) - dragStart;
            if (dragItem == null || e.LeftButton != MouseButtonState.Pressed || !GetIsDragSource((DependencyObject)sender)
                || (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }
            object item = dragItem;
            dragItem = null;
            System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(DataFormat, item), DragDropEffects.Move);
        }

        static void HandOn(object sender, DragEventArgs e, bool drop)
        {
            DropInfo dropInfo = new DropInfo() { Data = e.Data.GetData(DataFormat), TargetItem = ItemUnder(sender, e.OriginalSource), Effects = DragDropEffects.None };
            IDropTarget handler = GetDropHandler((DependencyObject)sender);
            if (dropInfo.Data != null && handler != null)
            {
                if (drop)
                {
                    handler.Drop(dropInfo);
                }
                else
                {
                    handler.DragOver(dropInfo);
                }
            }
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        static void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            HandOn(sender, e, false);
        }

        static void DropTarget_Drop(object sender, DragEventArgs e)
        {
            HandOn(sender, e, true);
        }
    }
}
