/*
 * Stores text notes for one MLRoot and places them on the viewer's overlay.
 * MLImageCommentCollection owns an observable list of MLImageComment, gives each note a
 * back-reference on add or load, and forwards render calls and serialization of the list. On each
 * RenderOverlay a note projects its 3D anchor through the camera into overlay coordinates and
 * writes the screen position and depth. It then recomputes visibility and dot and text margins,
 * and draws a three-segment leader line from the dot to the text. Setters raise change
 * notifications and recompute derived values, so DotVisibility drives TextVisibility and position
 * changes drive the margins. Text either follows the dot by an offset or is pinned at overlay
 * fractions recorded while it was unpinned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using CGeometrica;
using CSerializer;
using System.Windows.Media;

namespace MonolithCore
{
    /// <summary>
    /// Holds the text notes of one MLRoot. Render skips hidden notes, but RenderOverlay always
    /// forwards to every note; each note checks its own IsVisible and the collection's.
    /// </summary>
    public class MLImageCommentCollection : ICFileSerializable, RenderingGeneric.IRenderable, RenderingGeneric.IOverlayGraphic, INotifyPropertyChanged
    {
        /// <summary>
        /// Owner root; AddComment sets its redraw flag, and notes read the viewer's viewport sizes
        /// through it.
        /// </summary>
        protected MLRoot voxelRoot;
        /// <summary>
        /// An ObservableCollection, so views bound to Comments see notes being added and removed.
        /// </summary>
        protected ObservableCollection<MLImageComment> comments = new ObservableCollection<MLImageComment>();

        bool isRenderVisible = true;

        public MLImageCommentCollection(MLRoot _root)
        {
            voxelRoot = _root;
        }

        public MLRoot VoxelRoot
        {
            get { return voxelRoot; }
        }

        /// <summary>
        /// Collection is set before the note is added, so the note can reach the viewport once it
        /// renders. NeedRedraw is set so the new note is drawn.
        /// </summary>
        public MLImageComment AddComment(CVector p, string text)
        {
            MLImageComment comment = new MLImageComment();
            comment.Position3D = p;
            comment.Text = text;
            comment.Collection = this;

            comments.Add(comment);

            voxelRoot.RenderingContext.NeedRedraw = true;

            return comment;
        }

        public void RemoveComment(MLImageComment c)
        {
            // A note that is not in the list is ignored, because Remove returns false.
            comments.Remove(c);
        }

        public ObservableCollection<MLImageComment> Comments
        {
            get { return comments; }
        }

        public virtual void RenderOverlay(RenderingGeneric.MLOverlayManager v, RenderingGeneric.RenderingContext rc)
        {
            // Screen positions of notes are refreshed only through this call, since only a note's
            // RenderOverlay projects its anchor.
            foreach(var comment in comments)
            {
                comment.RenderOverlay(v, rc);
            }
        }

        public virtual void Render(RenderingGeneric.RenderingContext rc)
        {
            if (IsVisible == false)
                return;

            foreach (var comment in comments)
            {
                comment.Render(rc);
            }
        }

        public virtual bool IsVisible
        {
            get { return isRenderVisible; }
            // Notes do not react at once: each one reads this flag in UpdateVisibilities on its
            // next RenderOverlay.
            set
            {
                isRenderVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        #region serializable implementation

        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
            // Notes are written under the chunk name "Comments"; DeSerialize reads the same name.
            CFileSerializableAttr.AutoSerialize<MLImageComment>(comments, _parent, "Comments");
        }

        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
            CFileSerializableAttr.AutoDeSerialize<MLImageComment>(comments, _parent, "Comments", (cf) =>
                {
                    // Restored notes get the same back-reference as notes from AddComment, which
                    // Viewport and the overlay sizes need.
                    MLImageComment c = new MLImageComment();
                    c.Collection = this;
                    return c;
                });
        }

        #endregion

        #region notify properties changed

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    /// <summary>
    /// One note: a 3D anchor in the scene, plus a screen position and depth recomputed from the
    /// camera. Its text box either follows the dot by an offset or is pinned at fractions of the
    /// overlay size.
    /// </summary>
    public class MLImageComment : ICFileSerializable, RenderingGeneric.IRenderable, RenderingGeneric.IOverlayGraphic, INotifyPropertyChanged
    {
        #region members

        protected MLImageCommentCollection collection;
        /// <summary>
        /// Scene-space anchor, saved with the file; Position3DX, Y and Z change its components in
        /// place.
        /// </summary>
        [CFileSerializableAttr]
        protected CVector position3D = new CVector();
        /// <summary>
        /// Overlay-space position of the dot, written on each RenderOverlay and not saved.
        /// </summary>
        protected Point position = new Point();
        /// <summary>
        /// Projected depth from the camera; zero or less hides the dot.
        /// </summary>
        protected double positionZ;
        [CFileSerializableAttr]
        double pinPositionXNorm, pinPositionYNorm;
        [CFileSerializableAttr]
        protected double offsetX = 20; //offset
        [CFileSerializableAttr]
        protected double offsetY = 20; //offset
        [CFileSerializableAttr]
        protected bool isPinned = false;
        [CFileSerializableAttr]
        protected string text = "";
        [CFileSerializableAttr]
        protected bool isTextOpen = true;
        /// <summary>
        /// Dot diameter; the dot margin subtracts half of it so the dot is centred on Position.
        /// </summary>
        protected double dotSize = 10;
        /// <summary>
        /// Placeholder margins, used only until the first update.
        /// </summary>
        protected Thickness dotMargin = new Thickness(100, 100, 0, 0);
        protected Thickness textMargin = new Thickness(100, 100, 0, 0);
        /// <summary>
        /// Both visibilities start as Visible, the enum's default value, until the first
        /// RenderOverlay.
        /// </summary>
        Visibility dotVisibility;
        Visibility textVisibility;
        bool isRenderVisible = true;

        

        #endregion

        #region constructor

        public MLImageComment()
        {
        }

        #endregion


        #region manage members

        public MLImageCommentCollection Collection
        {
            get { return collection; }
            set { collection = value; }
        }
        public RenderingGeneric.RenderingViewport Viewport
        {
            get
            {
                if (collection == null)
                    return null;
                // Reached through the owner root's viewer; null only when the note has no
                // collection.
                return collection.VoxelRoot.Viewer.Viewport;
            }
        }

        public double OverlayWidth
        {
            get
            {
                // Without a collection the size is 1, so pinned margins equal the raw fractions.
                if (collection == null)
                    return 1;
                return collection.VoxelRoot.Viewer.Viewport.OverlayWidth;
            }
        }

        public double OverlayHeight
        {
            get
            {
                if (collection == null)
                    return 1;
                return collection.VoxelRoot.Viewer.Viewport.OverlayHeight;
            }
        }

        public CVector Position3D
        {
            set
            {
                position3D = value;

                NotifyPropertyChanged("Position3D");
                NotifyPropertyChanged("Position3DX");
                NotifyPropertyChanged("Position3DY");
                NotifyPropertyChanged("Position3DZ");
            }
            get
            {
                return position3D;
            }
        }

        public double Position3DX
        {
            set
            {
                // Changes one component of the existing anchor in place and also announces
                // Position3D as changed.
                position3D.x = value;

                NotifyPropertyChanged("Position3D");
                NotifyPropertyChanged("Position3DX");
            }
            get
            {
                return position3D.x;
            }
        }

        public double Position3DY
        {
            set
            {
                position3D.y = value;

                NotifyPropertyChanged("Position3D");
                NotifyPropertyChanged("Position3DY");
            }
            get
            {
                return position3D.y;
            }
        }

        public double Position3DZ
        {
            set
            {
                position3D.z = value;

                NotifyPropertyChanged("Position3D");
                NotifyPropertyChanged("Position3DZ");
            }
            get
            {
                return position3D.z;
            }
        }

        public Point Position
        {
            set
            {
                // Unlike PositionX and PositionY, this setter notifies and recomputes even when
                // the value is unchanged.
                position = value;

                NotifyPropertyChanged("Position");
                NotifyPropertyChanged("PositionX");
                NotifyPropertyChanged("PositionY");

                UpdateDotSizeAndMargins();
            }
            get
            {
                return position;
            }
        }

        public double PositionX
        {
            set
            {
                // Equal values return early, so redrawing a note that did not move raises no
                // notifications.
                if (position.X == value)
                    return;

                position.X = value;

                NotifyPropertyChanged("Position");
                NotifyPropertyChanged("PositionX");

                UpdateDotSizeAndMargins();
            }
            get
            {
                return position.X;
            }
        }

        public double PositionY
        {
            set
            {
                if (position.Y == value)
                    return;

                position.Y = value;

                NotifyPropertyChanged("Position");
                NotifyPropertyChanged("PositionY");

                UpdateDotSizeAndMargins();
            }
            get
            {
                return position.Y;
            }
        }

        public double PositionZ
        {
            set
            {
                if(positionZ == value)
                    return;

                // Only stores the depth; the hide decision is made by UpdateVisibilities, which
                // RenderOverlay calls next.
                positionZ = value;

                NotifyPropertyChanged("PositionZ");

                UpdateDotSizeAndMargins();
            }
            get { return positionZ; }
        }

        public double PinPositionXNorm
        {
            set
            {
                if (pinPositionXNorm == value)
                    return;

                pinPositionXNorm = value;

                NotifyPropertyChanged("PinPositionXNorm");

                // Pinned text placement depends on these fractions, so the text margin is
                // recomputed at once.
                UpdateTextMargins();
            }
            get { return pinPositionXNorm; }
        }

        public double PinPositionYNorm
        {
            set
            {
                if (pinPositionYNorm == value)
                    return;

                pinPositionYNorm = value;

                NotifyPropertyChanged("PinPositionYNorm");

                UpdateTextMargins();
            }
            get { return pinPositionYNorm; }
        }

        public double OffsetX
        {
            set
            {
                offsetX = value;

                NotifyPropertyChanged("OffsetX");

                UpdateTextMargins();
            }
            get { return offsetX; }
        }

        public double OffsetY
        {
            set {
                offsetY = value;

                NotifyPropertyChanged("OffsetY");

                UpdateTextMargins();
            }
            get { return offsetY; }
        }

        public bool IsPinned
        {
            set
            {
                // While pinned, the text stays at the last fractions recorded during unpinned
                // rendering, so it keeps its place on screen as the camera moves.
                isPinned = value;

                NotifyPropertyChanged("IsPinned");

                UpdateTextMargins();
            }
            get { return isPinned; }
        }

        public string Text
        {
            set
            {
                text = value;

                NotifyPropertyChanged("Text");
            }
            get { return text; }
        }

        public bool IsTextOpen
        {
            set
            {
                if (isTextOpen == value)
                    return;
                isTextOpen = value;

                NotifyPropertyChanged("IsTextOpen");

                // Text visibility depends on this flag and on the dot's visibility.
                UpdateTextVisibility();
            }
            get { return isTextOpen; }
        }

        public double DotSize
        {
            set
            {
                if (dotSize == value)
                    return;
                dotSize = value;

                NotifyPropertyChanged("DotSize");

                UpdateDotSizeAndMargins();
            }
            get { return dotSize; }
        }

        public Thickness DotMargin
        {
            set
            {
                // Whole-value comparison; the update methods change the field's parts directly and
                // raise the notification themselves.
                if (dotMargin == value)
                    return;
                dotMargin = value;

                NotifyPropertyChanged("DotMargin");
            }
            get
            {
                return dotMargin;
            }
        }

        public Visibility DotVisibility
        {
            set
            {
                if (dotVisibility == value)
                    return;
                dotVisibility = value;

                NotifyPropertyChanged("DotVisibility");

                // Chained so the text is hidden whenever the dot is.
                UpdateTextVisibility();
            }
            get { return dotVisibility; }
        }

        public Thickness TextMargin
        {
            set
            {
                if (textMargin == value)
                    return;
                textMargin = value;

                NotifyPropertyChanged("TextMargin");
            }
            get { return textMargin; }
        }

        public Visibility TextVisibility
        {
            set
            {
                if (textVisibility == value)
                    return;
                textVisibility = value;


                NotifyPropertyChanged("TextVisibility");
            }
            get
            {
                return textVisibility;
            }
        }

        protected void UpdateVisibilities()
        {
            // A projected depth of zero or less hides the dot, as does IsVisible false on the note
            // or its collection. The DotVisibility setter then hides the text too.
            if (positionZ <= 0.0 || IsVisible == false || (collection != null && collection.IsVisible == false))
                DotVisibility = System.Windows.Visibility.Collapsed;
            else
                DotVisibility = System.Windows.Visibility.Visible;
        }

        protected void UpdateTextVisibility()
        {
            // Text shows only when the dot is visible and the note is open.
            if(dotVisibility == System.Windows.Visibility.Collapsed || isTextOpen == false)
                TextVisibility = System.Windows.Visibility.Collapsed;
            else
                TextVisibility = System.Windows.Visibility.Visible;
        }

        protected void UpdateTextMargins()
        {
            // Pinned example: fraction 0.25 with overlay width 800 gives Left 200. Unpinned
            // example: X 300 with offset 20 gives Left 320.
            if (isPinned == true)
            {
                textMargin.Left = pinPositionXNorm * OverlayWidth;
                textMargin.Top = pinPositionYNorm * OverlayHeight;
            }
            else
            {
                textMargin.Left = position.X + offsetX;
                textMargin.Top = position.Y + offsetY;
            }
            
            // Raised even when the margin did not change.
            NotifyPropertyChanged("TextMargin");
        }

        protected void UpdateDotSizeAndMargins()
        {
            // Centres the dot: X 300 with size 10 gives Left 295.
            dotMargin.Left = position.X - dotSize * 0.5;
            dotMargin.Top = position.Y - dotSize * 0.5;
            NotifyPropertyChanged("DotMargin");
        }

        #endregion


        #region rendering

        /// <summary>
        /// One shared pen, 1.5 units wide, for every note's leader line.
        /// </summary>
        static Pen linePen = new Pen(Brushes.Black, 1.5);

        public virtual void RenderOverlay(RenderingGeneric.MLOverlayManager v, RenderingGeneric.RenderingContext rc)
        {
            CVector p = new CVector();
            // Project fills p; its z is the depth that decides visibility below.
            rc.ViewportCamera.Project(ref p, ref position3D);

            CVector2 wpos = rc.Viewport.ViewportToOvelray(p.XY);
            PositionX = wpos.x;
            PositionY = wpos.y;

            PositionZ = p.z;

            UpdateVisibilities();

            if (isPinned == false)
            {
                // Recorded only while unpinned, so pinning later freezes the text where it last
                // was. Example: X 300 plus offset 20 over width 800 gives 0.4.
                PinPositionXNorm = (position.X + offsetX)/rc.Viewport.OverlayWidth;
                PinPositionYNorm = (position.Y + offsetY) / rc.Viewport.OverlayHeight;
            }

            // Margins come after Position and the pin fractions, because both feed them.
            UpdateDotSizeAndMargins();
            UpdateTextMargins();

            if(textVisibility == Visibility.Visible)
            {
                double x1=position.X;
                double y1=position.Y;
                double x2 = textMargin.Left;
                double y2 = textMargin.Top;

                double length;
                // Text to the right of the dot: a flat run for the first 20% of the gap, a slant
                // to the text's height ending at 80%, then flat into the text. Example: x1 100, x2
                // 200 gives segments 100–120, 120–180 and 180–200.
                if (x2 > x1)
                {
                    length = x2 - x1;
                    v.UnderContext.DrawLine(linePen, new Point(x1, y1), new Point(x1 + length*0.2, y1));
                    v.UnderContext.DrawLine(linePen,new Point(x1 + length * 0.2, y1), new Point(x1 + length * 0.8, y2));
                    v.UnderContext.DrawLine(linePen,new Point(x1 + length * 0.8, y2), new Point(x2, y2));
                }
                else
                {
                    // Text at or left of the dot: a flat run 200 units right from the text corner,
                    // a slant to the dot's height at 80% of the gap past x2, then flat to the dot.
                    // Example: x2 100, x1 300 gives 100–300, 300–260 and 260–300.
                    length = x1 - x2;
                    v.UnderContext.DrawLine(linePen, new Point(x2, y2), new Point(x2+200, y2));
                    v.UnderContext.DrawLine(linePen,new Point(x2+200, y2), new Point(x2 + length * 0.8, y1));
                    v.UnderContext.DrawLine(linePen,new Point(x2 + length * 0.8, y1), new Point(x1, y1));
                }

            }
        }

        public virtual void Render(RenderingGeneric.RenderingContext rc)
        {
            if (IsVisible == false)
                return;

        }

        public virtual bool IsVisible
        {
            get { return isRenderVisible; }
            set
            {
                // Read by UpdateVisibilities on the next RenderOverlay, not applied here.
                isRenderVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        #endregion


        #region serializable implementation

        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
        }

        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        
    }
}
