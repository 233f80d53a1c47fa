// Stand-in for SkiaSharp.Views.Forms (SKCanvasView): PaintSurface on a real SKSurface when first shown and on InvalidateSurface().
using System;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        const int DefaultSide = 100;

        static SKCanvasView()
        {
            Host.VisiblePageChanged += page =>
            {
                if (page != null)
                    foreach (var view in Host.Descendants(page).OfType<SKCanvasView>().Where(v => v.IsShown()))
                        view.SendShown();
            };
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public SKSize CanvasSize { get; private set; }

        public void InvalidateSurface()
        {
            Paint();
        }

        public void SendShown()
        {
            if (CanvasSize.IsEmpty)
                Paint();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
                Host.Post(() =>
                {
                    if (IsShown())
                        SendShown();
                });
        }

        bool IsShown()
        {
            Element element = this;
            while (element != null && !(element is Page))
            {
                if (element is VisualElement visual && !visual.IsVisible)
                    return false;
                element = element.Parent;
            }
            return element != null && element == Host.VisiblePage;
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        void Paint()
        {
            var info = new SKImageInfo(Side(WidthRequest, Width), Side(HeightRequest, Height), SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            // The surface is created off-screen and disposed after the handler runs, so nothing
            // drawn is ever displayed. The real view paints onto its on-screen canvas.
            // InvalidateSurface also paints at once here instead of scheduling a redraw.
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
            CanvasSize = new SKSize(info.Width, info.Height);
        }

        static int Side(double requested, double actual)
        {
            var side = requested > 0 ? requested : actual > 0 ? actual : DefaultSide;
            return Math.Max(1, (int)Math.Ceiling(side));
        }
    }
}
