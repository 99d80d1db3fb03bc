/*
 * Provides one shared, lazily built list of meta-text presets and draws animated previews of them.
 * The private constructor scans the embedded resource names under the "MetaTextCollections."
 * folder of this type's resource path, deserializes each one, turns descriptions that are resource
 * keys into display text, sorts the list and then loads custom items. DrawItem builds a Titler
 * from the selected item's effect and caches it with that item in two fields; later calls for the
 * same item only move the timeline to the requested progress and render into an image drawn at the
 * canvas origin.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;

using Sony.RaldaVo.TextGen.Core;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    public class MetaTextCollection : Collection<MetaTextCollectionItem>
    {
        /// <summary>
        /// Holds the single instance; the runtime runs this static constructor on first use, so all
        /// resource loading happens when Instance is first read.
        /// </summary>
        private class StaticConstructor
        {
            internal static readonly MetaTextCollection Instance;
    
            static StaticConstructor()
            {
                Instance = new MetaTextCollection();
            }
        }
    
        private MetaTextCollection()
        {
            Description = ResManager.GetDisplayString(typeof(MetaTextCollection), "_Collection");
    
            string[] rn = ResManager.GetResourceNames(this);
            string rnp = ResManager.ResourcePath(this, string.Empty) + "MetaTextCollections.";
    
            foreach (string name in rn)
            {
                if (name.StartsWith(rnp))
                {                  
                    // fn is the name relative to the folder prefix, e.g.
                    // "<prefix>MetaTextCollections.Title.xml" gives "Title.xml", which is passed
                    // to Deserialize with the folder name put back in front.
                    string fn = name.Substring(rnp.Length);
    
                    try
                    {
                        MetaTextCollectionItem mct = (MetaTextCollectionItem)SerializerCache.Deserialize(this, "MetaTextCollections." + fn, typeof(MetaTextCollectionItem));

                        // A description starting with an underscore is treated as a display-string
                        // key and replaced by its localized text; other descriptions are kept as
                        // written.
                        if (!string.IsNullOrEmpty(mct.Description) && mct.Description.StartsWith("_"))
                        {
                            mct.Description = ResManager.GetDisplayString(typeof(MetaTextCollectionItem), mct.Description);
                        }
                        Items.Add(mct);
                    }
                    catch (Exception)
                    {
                    }
    
                }
            }
            // Only the built-in items are sorted here; custom items are loaded after the sort.
            Items.Sort(new Comparison<MetaTextCollectionItem>(Collection<MetaTextCollectionItem>.ICollectionItemCompare));
            LoadCustomItems(typeof(MetaTextCollectionItem));
        }
    
        public static MetaTextCollection Instance
        {
            get
            {
                return StaticConstructor.Instance;
            }
        }

        /// <summary>
        /// titler and cachedItem are shared across DrawItem calls; the Titler is rebuilt each time
        /// a different item is drawn.
        /// </summary>
        Titler titler = null;
        ICollectionItem cachedItem = null;

        public override double GetSuggestedPreviewDuration(ICollectionItem iItem)
        {
            MetaTextCollectionItem item = (MetaTextCollectionItem)iItem;

            // The base preview length is scaled by the item's PreviewSegment, e.g. a base of 4 and
            // a segment of 0.5 give 2.
            return base.GetSuggestedPreviewDuration(iItem) * item.PreviewSegment;
        }

        public override void DrawItem(GraphicsState gs, CanvasNode canvas, ICollectionItem item, double progress)
        {
            // Any exception while building or rendering is discarded, so a failing item simply
            // draws nothing.
            try
            {
                MetaTextCollectionItem mctItem = (MetaTextCollectionItem)item;

                MetaTextEffect mte = mctItem.Effect;

                // Items are compared by reference; the Titler and row are built from clones, so
                // the item's own effect node and row are not altered.
                if (cachedItem != item)
                {
                    // Create a titler for the item, and cache it
                    Titler titler = new Titler((MetaTextNode)mte.TextNode.Clone());

                    // populate in the timeline row
                    Timeline.Row row = mte.TimelineRow.Clone();
                    row.DataContext = titler;

                    // Replace the node alias with the correct one
                    row.ReplaceIndices("MetaTextNodes", -1, 0);

                    // Set the duration of the animation timeline
                    titler.AnimationTimeline.Range = GetSuggestedPreviewDuration(item);
                    titler.AnimationTimeline.RowContainer.AddRow(titler, row);

                    // Bring the timeline back to start
                    titler.AnimationTimeline.UpdateTime(0, true);

                    this.titler = titler;
                    this.cachedItem = item;
                }

                if (titler != null)
                {
                    // PreviewSegment enters twice, once here and once through Range: with a base
                    // duration of 4 and a segment of 0.5, Range is 2, and progress 0.5 gives a
                    // time of 0.5 × 0.5 × 2 = 0.5.
                    double time = progress * mctItem.PreviewSegment * titler.AnimationTimeline.Range;

                    titler.AnimationTimeline.UpdateTime(time, false);

                    // Force a recompute of the text node matrices
                    titler.MetaTextNodes[0].UpdateSubNodeMatrices();

                    RenderSettings rs = new RenderSettings(canvas.Dimensions.Width, canvas.Dimensions.Height, 1, 1);

                    // Canvas size is rounded up to whole pixels, e.g. a width of 100.2 becomes
                    // 101.
                    int imageWidth = (int)Math.Ceiling(rs.Width);
                    int imageHeight = (int)Math.Ceiling(rs.Height);
                    // The locked image and the bitmap made from it are both disposed before each
                    // call returns.
                    using (ImageLock imageLock = ImageManager.Instance.GetFilledImageLock(imageWidth, imageHeight, PixelFormat.PArgb32bpp, rs.Background))
                    {
                        titler.RenderTo(imageLock, rs);

                        using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(imageLock))
                        {
                            gs.Graphics.DrawImageUnscaled(bitmap, 0, 0);
                        }
                    }
                }
            }
            catch (Exception) 
            {
            }
        }
    }

}
