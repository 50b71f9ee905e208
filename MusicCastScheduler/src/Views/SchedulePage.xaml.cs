/*
 * Edits one schedule bound to a ScheduleViewModel, opening WeeklyPatternPage to create or edit
 * weekly patterns. Add, save and delete messages from that page come back through MessagingCenter,
 * and the handlers keep the item's WeeklyPatterns list in step with the view-model's pattern
 * collection. Device selections are copied from the view model into the item before a pattern page
 * opens and before saving. Save, clone and delete each send the schedule item as a message and
 * then pop this page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MusicCastScheduler.ViewModels;
using MusicCastScheduler.Models;
using Xamarin.Essentials;

namespace MusicCastScheduler.Views
{
  [DesignTimeVisible(false)]
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SchedulePage 
    : ContentPage
  {
    ScheduleViewModel viewModel;

    /// <summary>
    /// Subscriptions are made here and never removed in this class, so each constructed page stays
    /// registered for pattern messages from any WeeklyPatternPage; a new pattern is added only by
    /// the page that the pattern page was opened from.
    /// </summary>
    public SchedulePage(ScheduleViewModel viewModel)
    {
      InitializeComponent();

      BindingContext = this.viewModel = viewModel;


      // Delete is offered only for an existing schedule. Inserting at index 0 places it before the
      // toolbar items declared in XAML.
      if (!viewModel.IsNew)
      {
        var ti = new ToolbarItem { Text = "Delete" };
        ti.Clicked += Delete_Clicked;
        ToolbarItems.Insert( 0, ti );
      }

      MessagingCenter.Subscribe<WeeklyPatternPage, WeeklyActionPattern>( this, WeeklyPatternPage.MsgAddPattern, OnAddPattern );
      MessagingCenter.Subscribe<WeeklyPatternPage, WeeklyActionPattern>( this, WeeklyPatternPage.MsgSavePattern, OnSavePattern );
      MessagingCenter.Subscribe<WeeklyPatternPage, WeeklyActionPattern>( this, WeeklyPatternPage.MsgDeletePattern, OnDeletePattern );
    }
    protected override void OnAppearing()
    {
      base.OnAppearing();
      Device.BeginInvokeOnMainThread(async () =>
      {
        if (!viewModel.Settings.IntroShown03)
        {
          // The flag is set in both the view-model settings and App settings before the dialog is
          // awaited, so appearing again while the dialog is open does not show it twice.
          viewModel.Settings.IntroShown03 = App.Settings.IntroShown03 = true;
          await new DisplayDialogs().DisplayIntroSchedulePage(this);
        }
      });
    }
    async void OnPatternSelected( object sender, EventArgs e )
    {
      // The tapped element's binding context is cast directly, so any type other than
      // WeeklyPatternViewModel throws.
      var pvm = (WeeklyPatternViewModel) ((BindableObject)sender).BindingContext;

      // Device choices are written into the item before leaving the page, so they are kept while
      // patterns are edited.
      GetSelectedDeviceIDs();

      await Navigation.PushAsync(new WeeklyPatternPage( pvm ));
    }

    public const string MsgAddSchedule = "MsgAddSchedule";
    public const string MsgSaveSchedule = "MsgSaveSchedule";
    public const string MsgDeleteSchedule = "MsgDeleteSchedule";
    public const string MsgCloneSchedule = "MsgCloneSchedule";

    async void Clone_Clicked( object sender, EventArgs e )
    {
      if (await DisplayAlert( "Clone schedule?", $"Clone this schedule?", "Ok", "Cancel" ))
      {
        MessagingCenter.Send(this, MsgCloneSchedule, viewModel.Item);
        await Navigation.PopAsync();
      }
    }
    
    async void AddPattern_Clicked( object sender, EventArgs e )
    {
      // The pattern is not attached to the schedule here; OnAddPattern adds it only when the
      // pattern page sends its add message.
      var wpvm = new WeeklyPatternViewModel( viewModel, new WeeklyActionPattern(), true );

      GetSelectedDeviceIDs();

      await Navigation.PushAsync(new WeeklyPatternPage( wpvm ));
    }
    async void Save_Clicked( object sender, EventArgs e )
    {
      // A schedule with no patterns is not sent anywhere; the user is sent to add a pattern
      // instead, and this page stays open.
      if (viewModel.Item.WeeklyPatterns.Count == 0)
      {
        AddPattern_Clicked(sender, e);
        return;
      }

      GetSelectedDeviceIDs();

      if (viewModel.IsNew)
        MessagingCenter.Send(this, MsgAddSchedule, viewModel.Item);
      else
        MessagingCenter.Send(this, MsgSaveSchedule, viewModel.Item);

      await Navigation.PopAsync();
    }
    private void GetSelectedDeviceIDs()
    {
      viewModel.Item.DeviceIDs = viewModel.GetSelectedDeviceIDs();
    }
    async void Delete_Clicked( object sender, EventArgs e )
    {
      if (await DisplayAlert( "Delete schedule?", $"Delete this schedule for {viewModel.Text}?", "Ok", "Cancel" ))
      {
        MessagingCenter.Send(this, MsgDeleteSchedule, viewModel.Item);  
        await Navigation.PopAsync();
      }
    }
    void OnAddPattern( WeeklyPatternPage page, WeeklyActionPattern pattern )
    {
      // Every constructed SchedulePage receives this message, so only the page on the sender's
      // navigation stack adds the pattern.
      if (!page.Navigation.NavigationStack.Contains( this ))
        return;
      viewModel.Item.WeeklyPatterns.Add( pattern );
      viewModel.WeeklyPatterns.Add( new WeeklyPatternViewModel( viewModel, pattern, false ) );
    }
    void OnSavePattern( WeeklyPatternPage page, WeeklyActionPattern pattern )
    {
      // The whole collection is rebuilt from the item rather than one entry being updated. Unlike
      // add, this handler does not check the navigation stack.
      viewModel.RepopulateWeeklyPatterns();
    }
    void OnDeletePattern( WeeklyPatternPage page, WeeklyActionPattern pattern )
    {
      viewModel.Item.WeeklyPatterns.Remove( pattern );

      // The view model is found by reference equality with the deleted pattern.
      var match = viewModel.WeeklyPatterns.FirstOrDefault( vm => vm.Item == pattern );
      viewModel.WeeklyPatterns.Remove( match );
    }
  }
}
