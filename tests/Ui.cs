using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Xamarin.Forms;

/// <summary>
/// Taps and clicks on the app's pages on the main thread, as the renderers pass a user's touch on.
/// </summary>
static class Ui
{
    public static Task Tap(Page page, string toolbarItem)
    {
        return AndroidSystem.RunOnMainThread(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == toolbarItem)).Activate());
    }

    public static Task Click(Element root, string button)
    {
        return AndroidSystem.RunOnMainThread(() => ((IButtonController)Find<Button>(root, b => b.Text == button)).SendClicked());
    }

    public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
    {
        return FindAll<T>(root).First(e => match == null || match(e));
    }

    public static IEnumerable<T> FindAll<T>(Element root) where T : Element
    {
        return All(root).OfType<T>();
    }

    static IEnumerable<Element> All(Element element)
    {
        return ((IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(All(c)));
    }

    /// <summary>
    /// The view a renderer makes for one item of a list.
    /// </summary>
    public static View ItemView(ItemsView list, object item)
    {
        var view = (View)list.ItemTemplate.CreateContent();
        view.BindingContext = item;
        return view;
    }

    public static Task TapItem(ItemsView list, object item)
    {
        return AndroidSystem.RunOnMainThread(() =>
        {
            var view = ItemView(list, item);
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(view);
        });
    }

    public static Task CheckItem(ItemsView list, object item, bool check = true)
    {
        return AndroidSystem.RunOnMainThread(() => Find<CheckBox>(ItemView(list, item)).IsChecked = check);
    }

    /// <summary>
    /// The page on top of the stack once it shows a T whose view model has loaded.
    /// </summary>
    public static async Task<T> Shown<T>(NavigationPage navigation) where T : Page
    {
        await AppTest.WaitFor(() => navigation.CurrentPage is T && navigation.CurrentPage.BindingContext != null);
        return (T)navigation.CurrentPage;
    }
}
