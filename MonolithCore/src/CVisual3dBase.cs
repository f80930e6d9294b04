/*
 * Serves as the base for interactive 3D gizmos: it keeps a local offset, an RGBA colour and a
 * visibility flag, draws through a RenderingContext and turns captured mouse input into drag
 * motion. MouseDown records the press point and its distance from the current offset, asks
 * StartDragging for a drag plane and, if dragging starts, captures the mouse. Each captured
 * MouseMove intersects the camera's mouse ray with that plane and moves the offset, and MouseUp
 * releases capture and ends the drag. Assignments to OffsetLocal pass through ApplyConstraints,
 * where ConstraintRequest subscribers may replace the point, then raise change notifications and
 * schedule a redraw. Subclasses draw by overriding RenderCore, which both the visible and the
 * selection pass call.
 */
using System;
using System.Linq;
using System.ComponentModel;
using CGeometrica;
using RenderingGeneric;

namespace MonolithCore
{
    public class CVisual3dBase:Selectable,IRenderable,INotifyPropertyChanged,IOverlayGraphic
    {
        #region FIELDS

        /// <summary>
        /// Subscribers get the proposed offset in LocalConstraintEventArgs and may replace it
        /// through newP; whether any subscriber exists is what HasConstraints reports.
        /// </summary>
        public event EventHandler<LocalConstraintEventArgs> ConstraintRequest;
        RenderingContext rContext;
        /// <summary>
        /// Holds the current offset. The per-axis setters write into this same instance when no
        /// constraints exist, while the OffsetLocal setter replaces the reference.
        /// </summary>
        CVector offsetLocal = new CVector();
        /// <summary>
        /// Default is mid-grey with 0.7 alpha. Color and SetColor overwrite the four elements in
        /// place, so the array reference handed out by the Color getter stays the same object.
        /// </summary>
        protected double[] color = new double[] { 0.5, 0.5, 0.5, 0.7 };
        bool isDragable = true;
        /// <summary>
        /// Drag state shared by MouseDown, StartDragging, Drag and MouseMove; it is also exposed
        /// through DragInfo and passed to the overridable drag hooks.
        /// </summary>
        protected CDragInfo dragInfo = new CDragInfo();
        bool isDragging;
        bool isVisible = true;
        public delegate void SelectableMouseEventHandler(CVisual3dBase sender, SelectableMouse3dEvent e);

        #endregion

        #region LIFECYCLE

        public CVisual3dBase(RenderingContext rc,int selPass):base(rc,selPass)
        {
            rContext = rc;
            // The Color setter copies the context's four components element by element, so this
            // object does not share the context's array; a null or short GizmoColor leaves the
            // default grey.
            Color = rc.GizmoColor;        
        }

        #endregion

        #region CONSTRAINTS

        /// <summary>
        /// With no subscribers the same p is returned untouched; otherwise the event is raised and
        /// whatever the handlers left in newP becomes the result.
        /// </summary>
        public CVector ApplyConstraints(CVector p)
        {
            if (!HasConstraints)
            {
                return p; 
            }

            LocalConstraintEventArgs args = new LocalConstraintEventArgs(p);
            this.OnRaiseConstraintEvent(args);
            return args.newP; 
        }

        public bool HasConstraints
        {
            get
            {
                return !(ConstraintRequest == null); 
            }
        }


        protected virtual void OnRaiseConstraintEvent(LocalConstraintEventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // invocation list even if a subscriber detaches between them.
            EventHandler<LocalConstraintEventArgs> handler = ConstraintRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        #endregion 

        #region RENDERING
        public RenderingContext RContext
        {
            get { return rContext; }
            set { rContext = value; }
        }

        /// <summary>
        /// Priority is mouse-over, then active, then dragging; the stored colour is used only when
        /// none applies. A gizmo being dragged while hovered therefore shows the mouse-over colour.
        /// </summary>
        protected double[] CurrentColor
        {
            get
            {
                if (IsMouseOver) return rContext.GizmoMouseOverColor;
                if (IsActive) return rContext.GizmoActiveColor;
                if (IsCapturingMouse) return rContext.GizmoDragColor; 
                
                return color;
            }
        }
        /// <summary>
        /// Active objects draw with width 3, all others with 1; since the base IsActive is always
        /// false, width 3 only appears when a subclass overrides IsActive.
        /// </summary>
        protected double CurrentLineWidth
        {
            get
            {
                if (IsActive) return 3;
                return 1; 
            }
        }

        public virtual void Clear()
        {
            UnregisterSelectable();
        }

        #endregion

        #region MANIPULATION TRANSFORMATIONS

        #region TRANSLATION

        public virtual CVector OffsetLocal
        {
            get
            {
                return offsetLocal;
            }
            
            set
            {
                // The constraint runs before storing, so the stored offset is always the
                // constrained one; all four names are notified because a constraint may change any
                // axis.
                offsetLocal = ApplyConstraints(value); 
                
                NotifyPropertyChanged("OffsetLocal");
                NotifyPropertyChanged("OffsetLocalX");
                NotifyPropertyChanged("OffsetLocalY");
                NotifyPropertyChanged("OffsetLocalZ");

                ScheduleRedraw(); 

            }
        }

        public void ScheduleRedraw()
        {
            rContext.ScheduleRedraw(); 
        }

        #region COLOR

        public double[] Color
        {
            get { return color; }
            set 
            {
                // Null or fewer than four components are ignored silently; elements beyond the
                // fourth are ignored as well.
                if (value == null) return;
                if (value.Length < 4) return; 
                
                color[0]=value[0];
                color[1] = value[1];
                color[2] = value[2];
                color[3] = value[3];

                ScheduleRedraw(); 
            
            }
        }
        /// <summary>
        /// Writes the components in place and redraws but raises no property-changed notification.
        /// </summary>
        public void SetColor(double r,double g,double b,double a)
        {
            color[0] = r;
            color[1] = g;
            color[2] = b;
            color[3] = a;

            ScheduleRedraw()  ;
        }

        #endregion

        /// <summary>
        /// Here global and local are the same value. MouseDown and Drag both read or write
        /// OffsetGlobal, so a subclass overriding one side must keep the other consistent.
        /// </summary>
        public virtual CVector OffsetGlobal
        {
            get
            {
                return OffsetLocal;
            }
            set
            {
                // Going through OffsetLocal means constraints and notifications apply to global
                // moves too.
                OffsetLocal = value;
                ScheduleRedraw();
            }
        }



        public virtual double OffsetLocalX
        {
            get { return offsetLocal.x; }
            set 
            {
                // An unchanged value returns with no notification. With constraints, the full
                // vector goes through OffsetLocal so a constraint may alter all three axes;
                // otherwise only x is written in place.
                if (value == offsetLocal.x) return; 
                if (HasConstraints)
                {
                    OffsetLocal= new CVector(value, offsetLocal.y, offsetLocal.z);
                }
                else
                {
                    offsetLocal.x = value;
                    NotifyPropertyChanged("OffsetLocalX");
                    NotifyPropertyChanged("OffsetLocal");
                    ScheduleRedraw();
                }
            }
        }
        public virtual double OffsetLocalY
        {
            get { return offsetLocal.y; }
            set { 
                // Same scheme as OffsetLocalX, applied to the y axis.
                if (value == offsetLocal.y) return;
                if (HasConstraints)
                {
                    OffsetLocal = new CVector(offsetLocal.x, value, offsetLocal.z);
                }
                else
                {
                    offsetLocal.y = value;
                    NotifyPropertyChanged("OffsetLocalY");
                    NotifyPropertyChanged("OffsetLocal");
                    ScheduleRedraw();
                }
 
            }
        }
        public virtual double OffsetLocalZ
        {
            get { return offsetLocal.z; }
            set { 
                // Same scheme as OffsetLocalX, applied to the z axis.
                if (value == offsetLocal.z) return;
                if (HasConstraints)
                {
                    OffsetLocal = new CVector(offsetLocal.x, offsetLocal.y, value);
                }
                else
                {
                    offsetLocal.z = value;
                    NotifyPropertyChanged("OffsetLocalZ");
                    NotifyPropertyChanged("OffsetLocal");
                    ScheduleRedraw();
                }
 
            }
        }

        #endregion

        #region MOUSE

        #region MOUSE DOWN

        /// <summary>
        /// public handler called from Viewer.MouseDown
        /// </summary>
        public override bool MouseDown(SelectableMouse3dEvent e)
        {
            bool isHandlingMouseEvent = false;

            dragInfo.mousedownScreen = e.ViewportPoint;
            dragInfo.mousedownGlobal = e.Point3d;

            // mouseDifGlobal is the grab offset kept during the drag. A press at (5,2,0) on an
            // object at (4,2,0) gives (1,0,0), so the object keeps that distance from the cursor
            // instead of jumping its origin onto it.
            dragInfo.mouseDifGlobal = dragInfo.mousedownGlobal - OffsetGlobal;

            // mousedownGlobal must be recorded first because StartDragging builds the drag plane
            // through it.
            IsDragging = StartDragging(e, DragInfo);

            if (IsDragging)
            {
                IsCapturingMouse = true;
                RaiseStartDraggingEvent(e);
                isHandlingMouseEvent = true;
            }

            // MouseDownEvent is raised whether or not a drag started; the return value is true
            // only when one did.
            RaiseMouseDown(e);

            return isHandlingMouseEvent;
        }


        public event SelectableMouseEventHandler MouseDownEvent;

        protected virtual void RaiseMouseDown(SelectableMouse3dEvent e)
        {
            if (MouseDownEvent != null)
            {
                MouseDownEvent(this, e);
            }
        }


        #endregion

        #region MOUSE MOVE

        /// <summary>
        /// Entry point for all captured mousemove events on parent node
        /// </summary>
        public override bool MouseMove(SelectableMouse3dEvent e)
        {
            bool isHandlingMouseEvent = false;
            // Moves count as handled only while this object holds the mouse capture; the Drag hook
            // and DraggedEvent run only while dragging.
            if (IsCapturingMouse)
            {
                if (IsDragging)
                {
                    DragInfo.mouseScreenPrevious = DragInfo.mouseScreenNow; 
                    DragInfo.mouseScreenNow = e.ViewportPoint;
                    Drag(e, DragInfo);
                    RaiseDraggedEvent(e); 
                }
                isHandlingMouseEvent = true;
            }

            // MouseMoveEvent listeners are notified on every move, captured or not.
            RaiseMouseMove(e);
        
            return isHandlingMouseEvent;
        }

        public event SelectableMouseEventHandler MouseMoveEvent;

        protected virtual void RaiseMouseMove(SelectableMouse3dEvent e)
        {
            if (MouseMoveEvent != null)
            {
                MouseMoveEvent(this, e);
            }
        }

        #endregion
        #region MOUSE UP

        public override void MouseUp(SelectableMouse3dEvent e)
        {
            if (IsCapturingMouse)
                IsCapturingMouse  = false;
          
            if (IsDragging)
            {
                // The field is cleared directly, so ending a drag sends no IsDragging change
                // notification.
                isDragging = false;
                EndDragging(e, DragInfo);
                RaiseEndDraggingEvent(e);                
            }

            RaiseMouseUp(e);

            base.MouseUp(e); 
        }


        public event SelectableMouseEventHandler MouseUpEvent;

        protected virtual void RaiseMouseUp(SelectableMouse3dEvent e)
        {
            if (MouseUpEvent != null)
            {
                MouseUpEvent(this, e);
            }
        }

        #endregion

        #region CLICK

        public override void MouseClick(SelectableMouse3dEvent e)
        {
            // Click listeners run before the base class processes the click.
            RaiseClick(e);
            base.MouseClick(e); 
        }


        public event SelectableMouseEventHandler Click;

        protected virtual void RaiseClick(SelectableMouse3dEvent e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }


        #endregion
        
        #region DRAGGING

        /// <summary>
        /// When true, StartDragging keeps the DragPlane set from outside instead of building one.
        /// </summary>
        public bool HasFixedDragPlane
        {
            get { return dragInfo.hasFixedDragPlane; }
            set { dragInfo.hasFixedDragPlane = value; }
        }

        public CPlane DragPlane
        {
            get { return dragInfo.dragPlane; }
            set { dragInfo.dragPlane = value; }
        }

        /// <summary>
        /// called after MouseDown 
        /// </summary>
        public virtual bool StartDragging(SelectableMouse3dEvent e, CDragInfo drag)
        {
            // Only a left-button press on a dragable object starts a drag.
            if (IsDragable)
                if (e.Button == SelectableMouse3dEvent.BUTTON.LEFT_BUTTON)
                {
                    if (!drag.hasFixedDragPlane)
                    {
                        // A camera looking mostly up or down gets a horizontal plane at the press
                        // height with normal (0,0,1). Otherwise the plane is vertical through the
                        // press point, facing the camera's view direction flattened to the ground;
                        // with VZ having z 0.3, its x and y parts are kept and normalized.
                        if (InteractionPlane(e.Camera) == INTERACTIONPLANE.XY)
                            drag.dragPlane = new CPlane(0, 0, drag.mousedownGlobal.z, 0, 0, 1);
                        else
                        {
                            CVector orientation = e.Camera.VZ;
                            orientation.z = 0;
                            orientation.Normalize();
                            drag.dragPlane = new CPlane(drag.mousedownGlobal, orientation); 
                        }
                    }
                    ScheduleRedraw(); 
                    return true;
                }
            return false;
        }

        public virtual void Drag(SelectableMouse3dEvent e, CDragInfo drag)
        {
            // Intersect writes the hit point into newGlobal; subtracting the grab offset turns it
            // into the new object position.
            CVector newGlobal = new CVector();
            e.Camera.MouseRay.Intersect(drag.dragPlane, ref newGlobal);
            drag.newGlobalPosition = newGlobal - drag.mouseDifGlobal;
            // With a validator the object moves only when it returns true, and then to
            // validatedGlobalPosition as the validator left it; false leaves the object where it
            // is.
            if (drag.validator != null)
            {
                if (drag.validator(drag))
                    OffsetGlobal = drag.validatedGlobalPosition;
            }
            else
                OffsetGlobal = drag.newGlobalPosition;

        }

        public virtual void EndDragging(SelectableMouse3dEvent e, CDragInfo drag)
        {
            ScheduleRedraw(); 
        }

        public event SelectableMouseEventHandler StartDraggingEvent;

        protected virtual void RaiseStartDraggingEvent(SelectableMouse3dEvent e)
        {
            if (StartDraggingEvent != null)
            {
                StartDraggingEvent(this, e);
            }
        }

        public event SelectableMouseEventHandler EndDraggingEvent;

        protected virtual void RaiseEndDraggingEvent(SelectableMouse3dEvent e)
        {
            if (EndDraggingEvent != null)
            {
                EndDraggingEvent(this, e);
            }
        }

        public event SelectableMouseEventHandler DraggedEvent;

        protected virtual void RaiseDraggedEvent(SelectableMouse3dEvent e)
        {
            if (DraggedEvent != null)
            {
                DraggedEvent(this, e);
            }
        }


        public bool IsDragging
        {
            get { return isDragging; }
            set 
            { 
                isDragging = value;
                NotifyPropertyChanged("IsDragging"); 
            }
        }
        public bool IsDragable {
            get { return isDragable; }
            set 
            {
                isDragable = value;
                NotifyPropertyChanged("IsDragable"); 
            }
        }

        #endregion

        public CDragInfo DragInfo {
            get { return dragInfo; }
        }


        /// <summary>
        /// The 0.5 threshold on the view direction's z part decides between the horizontal and the
        /// vertical drag plane.
        /// </summary>
        public static INTERACTIONPLANE InteractionPlane(Viewer camera)
        {
            if (Math.Abs(camera.VZ.z) > .5)
                return INTERACTIONPLANE.XY;
            else return INTERACTIONPLANE.VERTICALVIEW;
        }

        #endregion

        #endregion

        #region ACTIVATION

        /// <summary>
        /// The base object is never active and ignores assignments.
        /// </summary>
        public virtual bool IsActive
        {
            get { return false; }
            set { }
        }

        #endregion

        public virtual void Render(RenderingContext rc)
        {
            // Hidden objects draw nothing. Texture unit 0 is disabled and the state colour set
            // before RenderCore, so subclasses draw untextured in the current colour.
            if (!IsVisible) return;
            
            rc.DisableTexture(0);
            rc.Draw.Color(CurrentColor);

            RenderCore(rc);
        }

        public virtual void RenderCore(RenderingContext rc)
        {

        }

        public virtual void RenderSelectionCore(RenderingContext rc)
        {
            // The selection pass reuses the visible geometry without setting a colour.
            RenderCore(rc); 
        }

        public virtual bool IsVisible
        {
            get { return isVisible; }
            set 
            { 
                // Notifies and redraws on every assignment, even when the value is unchanged.
                isVisible = value;
                NotifyPropertyChanged("IsVisible"); 
                ScheduleRedraw();
            }
        }

        public virtual void RenderOverlay(MLOverlayManager v, RenderingContext rc)
        {
            
        }

        public override void RenderForSelection(RenderingContext rc)
        {
            if (!IsVisible) return;

            rc.DisableTexture(0);
            RenderSelectionCore(rc);
        }


        public override bool IsSelectable
        {
            // A hidden object reports not selectable whatever the base flag holds.
            get { return base.IsSelectable && IsVisible; }
            set
            {
                // The comparison uses the combined getter: while hidden, assigning false matches
                // the false getter and is skipped, so the base flag stays true and the object
                // becomes selectable again once shown.
                if (IsSelectable != value)
                {
                    base.IsSelectable = value;
                    NotifyPropertyChanged("IsSelectable");
                }
            }
        }

        public override bool IsMouseOver
        {
            get
            {
                return base.IsMouseOver;
            }

            set
            {
                // Notifies only on an actual change; CurrentColor reads this flag first.
                if (IsMouseOver != value)
                {
                    base.IsMouseOver = value;
                    NotifyPropertyChanged("IsMouseOver");
                }
            }
        }


        #region INOTIFYPROPERTYCHANGED

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            // Listeners are called synchronously on the thread that changed the property.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        } 

        #endregion
    }

}
