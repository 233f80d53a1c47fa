/*
 * Shows the journey steps page. Each time the page appears, it re-wires the view model's event
 * subscriptions and loads journey data, and only then binds the view model, so bindings never see
 * a half-loaded model. Failures are reported to App Center Crashes with the candidate number. A
 * user alert is shown only when the connectivity check returns true. Back navigation is blocked,
 * and two SkiaSharp paint handlers draw dashed strokes: a blue border around a canvas and a single
 * top line.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using VirtualTracker.Helpers;
using VirtualTracker.ViewModels;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class JourneySteps : ContentPage
    {
        JourneyStepsViewModel journeyViewModel;
        private JourneySteps journey;
        private Xamarin.Forms.CarouselView stepsList;

        public JourneySteps()
        {
            InitializeComponent();
            this.journeyViewModel = new JourneyStepsViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // This runs on every appearance, so the earlier subscription is dropped before
                // events are subscribed again.
                journeyViewModel.UnsubscribeStatusChanges();
                journeyViewModel.SubscribeMessageEvents();
                journeyViewModel.IsCheckList = false;
                journeyViewModel.IsBusy = true;
                await journeyViewModel.LoadJourneyData();
                // If loading throws, this is skipped and BindingContext stays unchanged.
                BindingContext = journeyViewModel;
            }
            catch (Exception ex)
            {
                if (journeyViewModel.CheckNetworkConnectivity())
                {
                    journeyViewModel.AlertMessage();
                }
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                attributes.Add("JourneyView", "Binding Error");
                attributes.Add("CandidateNumber", AppUtilities.Candidate.CandidateNumber);
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                // This is cleared on both success and failure, so the busy indicator cannot stay
                // on after an error.
                journeyViewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Returning true marks the press as handled, which keeps the user on this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Do nothing
            return true;
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            using SKPathEffect dash = SKPathEffect.CreateDash(new float[] { 20, 20 }, 20);
            using SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Blue,
                StrokeWidth = 5,
                StrokeCap = SKStrokeCap.Butt,
                PathEffect = dash
            };

            using SKPath path = new SKPath();

            // Dashes are 20 px on and 20 px off, with a phase of 20, so each contour starts on a
            // gap. Strokes are centred on the canvas edges, so only about 2.5 px of the 5 px width
            // stays visible.
            path.MoveTo(0, 0);
            path.LineTo(info.Width, 0);

            path.MoveTo(info.Width, 0);
            path.LineTo(info.Width, info.Height);
            // The right and bottom edges form one contour, and the left edge follows as its own
            // contour to close the outline.
            path.LineTo(0, info.Height);

            path.MoveTo(0, 0);
            path.LineTo(0, info.Height);

            canvas.DrawPath(path, paint);
        }

        internal void OnCanvasViewPaintSurfaceLine(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();
            SKColor.TryParse("#00338e", out var lineColor);
            using SKPathEffect dash = SKPathEffect.CreateDash(new float[] { 20, 20 }, 20);
            using SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = lineColor,
                StrokeWidth = 5,
                StrokeCap = SKStrokeCap.Butt,
                PathEffect = dash
            };

            using SKPath path = new SKPath();

            // Only the top edge is drawn here, in the parsed colour instead of blue.
            path.MoveTo(0, 0);
            path.LineTo(info.Width, 0);

            canvas.DrawPath(path, paint);
        }
    }
}
