/*
 * Code-behind for a page that loads journey data through its view model and draws dashed lines
 * with SkiaSharp. Each time the page appears it unsubscribes and resubscribes the view model's
 * events, sets the busy flag and awaits the data load. Only after the load completes is the view
 * model bound. Failures are reported to App Center with the candidate number, and an alert is
 * shown when the connectivity check passes. Two paint handlers draw a dashed border on all four
 * canvas sides, or on the top edge alone.
 */
using Microsoft.AppCenter.Crashes;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using VirtualTracker.Helpers;
using VirtualTracker.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Journey : ContentPage
    {
        /// <summary>
        /// Created once per page instance, so the same view model is reused on every later
        /// appearance.
        /// </summary>
        JourneyViewModel journeyViewModel;
        public Journey()
        {
            InitializeComponent();

            journeyViewModel = new JourneyViewModel();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                //Events->
                journeyViewModel.UnsubscribeStatusChanges();
                journeyViewModel.SubscribeMessageEvents();

                journeyViewModel.IsCheckList = false;

                journeyViewModel.IsBusy = true;

                // If this throws, the binding below is skipped and BindingContext keeps its
                // previous value, which is null on the first appearance.
                await journeyViewModel.LoadJourneyData();

                BindingContext = journeyViewModel;
            }
            catch (Exception ex)
            {
                // The alert is shown only when this check returns true, but the error is tracked
                // in every case.
                if (journeyViewModel.CheckNetworkConnectivity())
                {
                    journeyViewModel.AlertMessage();
                }

                var dictionary = new Dictionary<string, string>();
                dictionary.Add("JourneyView", "Binding Error");
                dictionary.Add("CandidateNumber", AppUtilities.Candidate.CandidateNumber);

                Crashes.TrackError(ex, dictionary);
            }
            finally
            {
                // Runs on success and on failure, so the busy flag set before the load is always
                // cleared.
                journeyViewModel.IsBusy = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so Xamarin.Forms does not navigate
            // back from this page.
            return true;
        }

        //Canvas (journey's view)
        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            SKPaint paint;
            SKPath path;
            using SKPathEffect dash = SKPathEffect.CreateDash(new float[] { 20, 20 }, 20);

            // The dash pattern is 20-pixel dashes with 20-pixel gaps, starting 20 pixels into the
            // pattern. The 5-pixel stroke is centred on each line, so about 2.5 pixels of each
            // edge fall outside the canvas.
            paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Blue,
                StrokeWidth = 5,
                StrokeCap = SKStrokeCap.Butt,
                PathEffect = dash
            };

            // Four subpaths trace the canvas edges: top, right, bottom, then left from (0,0). On a
            // 300x200 canvas, the right edge runs from (300,0) to (300,200).
            path = new SKPath();
            path.MoveTo(0, 0);
            path.LineTo(info.Width, 0);
            path.MoveTo(info.Width, 0);
            path.LineTo(info.Width, info.Height);
            path.LineTo(0, info.Height);
            path.MoveTo(0, 0);
            path.LineTo(0, info.Height);

            // Disposes the paint and path after the draw; the dash effect is disposed when the
            // method exits.
            using (paint)
            using (path)
                canvas.DrawPath(path, paint);
        }

        private void OnCanvasViewPaintSurfaceLine(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            SKColor skColor;
            SKPaint paint;
            SKPath path;
            using SKPathEffect dash = SKPathEffect.CreateDash(new float[] { 20, 20 }, 20);

            SKColor.TryParse("#00338e", out skColor);

            paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = skColor,
                StrokeWidth = 5,
                StrokeCap = SKStrokeCap.Butt,
                PathEffect = dash
            };

            // Draws only the top edge, with the same dash and width as the border handler but in
            // the parsed colour.
            path = new SKPath();
            path.MoveTo(0, 0);
            path.LineTo(info.Width, 0);

            using (paint)
            using (path)
                canvas.DrawPath(path, paint);
        }
    }
}
