/*
 * Edits a two-dimensional color effect directly on a video scene element: it draws handles for the
 * effect's middle, start and end points and the lines joining them, highlights the handle under
 * the pointer, and drags handles with the left button. ConvertPoint maps effect points to editor
 * coordinates for hit tests and drawing, and InvConvertPointX/Y map the mouse back. MouseDown
 * picks one handle and snapshots the three points and the press position. MouseMove and MouseUp
 * then call Move, which rebuilds a copy of the effect from that snapshot plus the mouse offset and
 * submits it as a SetColorEffectAction.
 */
using System;
using Avalonia;
using Avalonia.Controls.Shapes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect;
using FenbeRa.Mathematics;
using SkiaSharp;

namespace LSS.GUI.VideoScenes
{
    /// <summary>
    /// Passes right-button presses, and presses or releases that are not on one of its handles, on
    /// to the VSETEdit base handlers, so ordinary editing still works away from the handles.
    /// </summary>
    public class VSETColorEffect2DEdit : VSETEdit
    {
        /// <summary>
        /// Effect of the assigned element, or null when the element's IG is not an IGColorEffect2D.
        /// DrawForeground skips drawing while it is null, but the mouse handlers need it to be set.
        /// </summary>
        IGColorEffect2D colorEffect2D = null;
        /// <summary>
        /// Colour for lines, the middle circle and arrow outlines in their normal state.
        /// HIGHLIGHT_COLOR marks the hovered handle and SELECTION_COLOR the dragged one; the two
        /// currently hold the same value.
        /// </summary>
        SKColor COLOR = new SKColor(220, 0, 0);
        SKColor HIGHLIGHT_COLOR = new SKColor(255, 133, 133);
        SKColor SELECTION_COLOR = new SKColor(255, 133, 133);

        /// <summary>
        /// Interior fill colours for the outlined arrows, painted by FillArrow before DrawArrow
        /// draws their edges, with the same normal, hover and drag variants as the colours above.
        /// </summary>
        SKColor BACKGROUND_COLOR = new SKColor(200, 200, 200);
        SKColor HIGHLIGHT_BACKGROUND_COLOR = new SKColor(255, 255, 255);
        SKColor SELECTION_BACKGROUND_COLOR = new SKColor(255, 255, 255);

        /// <summary>
        /// Calls OnInit, so a new instance starts with no effect, no drag or highlight flag and a
        /// zero press position.
        /// </summary>
        public VSETColorEffect2DEdit()
        {
            OnInit();
        }

        /// <summary>
        /// Supplies the Rect and InvertX/InvertY flags for every coordinate conversion, and its
        /// position in the scene is the index Move puts into the command.
        /// </summary>
        SceneElement videoElement;

        /// <summary>
        /// Assigning the element that is already held returns early, so colorEffect2D is only
        /// re-read when the element changes. A null value would throw when IG is read.
        /// </summary>
        public SceneElement VideoElement
        {
            get => videoElement; set
            {
                if (videoElement == value)
                    return;

                videoElement = value;

                // The 'as' cast yields null for an element whose IG is some other generator; the
                // overlay then draws nothing.
                colorEffect2D = videoElement.IG as IGColorEffect2D;
            }
        }

        public IGColorEffect2D ColorEffect2D => colorEffect2D;

        /// <summary>
        /// Runs the base initialisation, then drops the effect reference and clears every drag and
        /// highlight flag and the press position. videoElement is left as it was.
        /// </summary>
        public override void OnInit()
        {
            base.OnInit();


            colorEffect2D = null;

            draggedPoint1 = false;
            draggedPoint2 = false;
            draggedPoint3 = false;
            draggedLine12 = false;
            draggedLine13 = false;


            highlightPoint1 = false;
            highlightPoint2 = false;
            highlightPoint3 = false;
            highlightLine12 = false;
            highlightLine13 = false;

            startMouseX = 0;
            startMouseY = 0;
        }

        /// <summary>
        /// Mirrors OnInit after the base teardown, so a deinitialised tool keeps no effect
        /// reference and no pending drag.
        /// </summary>
        public override void OnDeinit()
        {
            base.OnDeinit();

            colorEffect2D = null;

            draggedPoint1 = false;
            draggedPoint2 = false;
            draggedPoint3 = false;
            draggedLine12 = false;
            draggedLine13 = false;


            highlightPoint1 = false;
            highlightPoint2 = false;
            highlightPoint3 = false;
            highlightLine12 = false;
            highlightLine13 = false;


            startMouseX = 0;
            startMouseY = 0;
        }

        /// <summary>
        /// Does nothing on deactivation, so the drag flags stay as they are until the next
        /// MouseDown, MouseUp, OnInit or OnDeinit clears them.
        /// </summary>
        public override void Unactivate()
        {
        }

		/// <summary>
		/// Effect-space copies of the three points, taken when a handle is pressed. Move builds the
		/// moved points from these rather than from the current effect, so repeated MouseMove calls
		/// do not add the offset up.
		/// </summary>
		Point origStartPoint;
        Point origEndPoint;
        Point origMiddlePoint;

        /// <summary>
        /// Which handle the current left-button press grabbed. MouseDown clears all five and sets
        /// at most one, and Move acts on the first true flag in this order.
        /// </summary>
        bool draggedPoint1 = false;
        bool draggedPoint2 = false;
        bool draggedPoint3 = false;
        bool draggedLine12 = false;
        bool draggedLine13 = false;


        /// <summary>
        /// Which handle is under the pointer. MousePreviewMove clears all five and sets at most
        /// one, and MouseDown sets the grabbed one. MouseMove clears them, so DrawForeground shows
        /// the selection colour during a drag.
        /// </summary>
        bool highlightPoint1 = false;
        bool highlightPoint2 = false;
        bool highlightPoint3 = false;
        bool highlightLine12 = false;
        bool highlightLine13 = false;

        /// <summary>
        /// Pointer position at the press, in editor coordinates. Move converts it with
        /// InvConvertPointX/Y on each call to get the drag offset.
        /// </summary>
        float startMouseX = 0;
        float startMouseY = 0;

        /// <summary>
        /// Hover test that checks handles in this order: middle point, start arrow, end arrow,
        /// middle-to-start line, middle-to-end line. The first one within sensitivity is
        /// highlighted; the method then redraws, marks the event handled and still forwards to the
        /// base before returning. A point therefore wins over a line passing near it.
        /// </summary>
        public override void MousePreviewMove(ref bool refHandled, float x, float y, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed,
        bool isShiftPressed)
        {
            // Clearing first keeps at most one highlight set.
            highlightPoint1 = false;
            highlightPoint2 = false;
            highlightPoint3 = false;
            highlightLine12 = false;
            highlightLine13 = false;

            // The hit radius and the arrow size both come from window-context settings passed
            // through InvProjH, putting them in the same coordinates as x, y and the converted
            // points. The 1.2 factor on the arrow size is the same here, in MouseDown and in
            // DrawForeground.
            float sensitivity = (float)editorContext.EditorWindow.InvProjH(editorContext.EditorWindow.WindowContext.MouseSensitivity);
            float arrowSize = (float)editorContext.EditorWindow.InvProjH(editorContext.EditorWindow.WindowContext.PointSize) * 1.2f;

            // Dereferenced without a null check, so VideoElement must hold a color-effect element
            // before hover events arrive.
            var colorEffect = colorEffect2D.CurrentEffect;

            // Point 1 is the middle, point 2 the start and point 3 the end, all in editor
            // coordinates.
            Point diffPoint1 = ConvertPoint(colorEffect.MiddlePoint);
            Point diffPoint2 = ConvertPoint(colorEffect.StartPoint);
            Point diffPoint3 = ConvertPoint(colorEffect.EndPoint);

            // Pulls the start handle back toward the middle by one arrow size. For example, middle
            // (0,0), start (10,0) and arrowSize 2 give diffPointB (8,0), which lies inside the
            // arrowhead drawn with its tip at the start point.
            Point unitVect = MathUtils.GetNormalizedVector(new Point(diffPoint2.X - diffPoint1.X, diffPoint2.Y - diffPoint1.Y));
            Point diffPointB = new Point(diffPoint2.X - unitVect.X * arrowSize, diffPoint2.Y - unitVect.Y * arrowSize);
         

            // Same pull-back for the end handle, giving diffPointC.
            unitVect = MathUtils.GetNormalizedVector(new Point(diffPoint3.X - diffPoint1.X, diffPoint3.Y - diffPoint1.Y));
            Point diffPointC = new Point(diffPoint3.X - unitVect.X * arrowSize, diffPoint3.Y - unitVect.Y * arrowSize);


            // we must treat the first point if and only if the colorEffect.ContainsPoint1 == true

            if (colorEffect.ContainsPoint1) {

                // DistPow2's result goes through a square root before it is compared with the
                // unsquared sensitivity.
                float dist = MathF.Sqrt((float)MathUtils.DistPow2((float)diffPoint1.X, (float)diffPoint1.Y, x, y));
                if (dist < sensitivity)
                {
                    highlightPoint1 = true;
                    editorUC.Redraw();
                    refHandled = true;
                    base.MousePreviewMove(ref refHandled, x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                    return;

                }
            }

            // we must treat the second point if and only if the colorEffect.ContainsPoint2 == true

            if (colorEffect.ContainsPoint2)
            {

                // The start handle is tested at diffPointB, not at the arrow tip.
                float dist = MathF.Sqrt((float)MathUtils.DistPow2((float)diffPointB.X, (float)diffPointB.Y, x, y));
                if (dist < sensitivity)
                {
                    highlightPoint2 = true;
                    editorUC.Redraw();
                    refHandled = true;
                    base.MousePreviewMove(ref refHandled, x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                    return;

                }
            }

            // we must treat the third point if and only if the colorEffect.ContainsPoint3 == true

            if (colorEffect.ContainsPoint3)
            {

                float dist = MathF.Sqrt((float)MathUtils.DistPow2((float)diffPointC.X, (float)diffPointC.Y, x, y));
                if (dist < sensitivity)
                {
                    highlightPoint3 = true;
                    editorUC.Redraw();
                    refHandled = true;
                    base.MousePreviewMove(ref refHandled, x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                    return;

                }
            }


            // we must treat the line 12 if and only if the colorEffect.ContainsPoint1 == true && colorEffect.ContainsPoint2 == true

            if (colorEffect.ContainsPoint1 && colorEffect.ContainsPoint2)
            {
                // Measured using the middle and diffPointB, which are the endpoints of the line
                // that DrawForeground draws.
                float dist = MathF.Sqrt((float)MathUtils.DistFromLinePow2((float)diffPoint1.X, (float)diffPoint1.Y,
                    (float)diffPointB.X, (float)diffPointB.Y,
                    x, y));

                if (dist < sensitivity)
                {
                    highlightLine12 = true;
                    editorUC.Redraw();
                    refHandled = true;
                    base.MousePreviewMove(ref refHandled, x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                    return;

                }
            }

            // we must treat the line 13 if and only if the colorEffect.ContainsPoint1 == true && colorEffect.ContainsPoint3 == true

            if (colorEffect.ContainsPoint1 && colorEffect.ContainsPoint3)
            {

                float dist = MathF.Sqrt((float)MathUtils.DistFromLinePow2((float)diffPoint1.X, (float)diffPoint1.Y,
                    (float)diffPointC.X, (float)diffPointC.Y,
                    x, y));

                if (dist < sensitivity)
                {
                    highlightLine13 = true;
                    editorUC.Redraw();
                    refHandled = true;
                    base.MousePreviewMove(ref refHandled, x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                    return;

                }
            }

            // Nothing is near the pointer, so only the base handler runs.
            base.MousePreviewMove(ref refHandled, x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);
        }

        /// <summary>
        /// On a left press, picks the handle under the pointer in the same order as
        /// MousePreviewMove, records which one is dragged and snapshots the three effect points. A
        /// press on a handle does not reach the base handler. Right presses, presses with no
        /// selected video element and presses away from every handle go to the base.
        /// </summary>
        public override void MouseDown(float x, float y, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (isRightButtonPressed)
            {
                base.MouseDown(x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                return;
            }

            // Any earlier drag is dropped before a new one can start.
            draggedPoint1 = false;
            draggedPoint2 = false;
            draggedPoint3 = false;
            draggedLine12 = false;
            draggedLine13 = false;


            highlightPoint1 = false;
            highlightPoint2 = false;
            highlightPoint3 = false;
            highlightLine12 = false;
            highlightLine13 = false;

            // Stored in editor coordinates; Move maps it back on each call.
            startMouseX = x;
            startMouseY = y;

            // Only checked for null; the handles below come from VideoElement and colorEffect2D.
            var currGeometry = ApplicationController.GetInstance().Context.SelVideoElement;

            if (currGeometry == null)
            {
                base.MouseDown(x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                return;
            }

            var colorEffect = colorEffect2D.CurrentEffect;

            float sensitivity = (float)editorContext.EditorWindow.InvProjH(editorContext.EditorWindow.WindowContext.MouseSensitivity);
            float arrowSize = (float)editorContext.EditorWindow.InvProjH(editorContext.EditorWindow.WindowContext.PointSize) * 1.2f;

            Point diffPoint1 = ConvertPoint(colorEffect.MiddlePoint);
            Point diffPoint2 = ConvertPoint(colorEffect.StartPoint);
            Point diffPoint3 = ConvertPoint(colorEffect.EndPoint);

            Point unitVect = MathUtils.GetNormalizedVector(new Point(diffPoint2.X - diffPoint1.X, diffPoint2.Y - diffPoint1.Y));
            Point diffPointB = new Point(diffPoint2.X - unitVect.X * arrowSize, diffPoint2.Y - unitVect.Y * arrowSize);


            unitVect = MathUtils.GetNormalizedVector(new Point(diffPoint3.X - diffPoint1.X, diffPoint3.Y - diffPoint1.Y));
            Point diffPointC = new Point(diffPoint3.X - unitVect.X * arrowSize, diffPoint3.Y - unitVect.Y * arrowSize);


            // we must treat the first point if and only if the colorEffect.ContainsPoint1 == true

            if (colorEffect.ContainsPoint1)
            {

                float dist = MathF.Sqrt((float)MathUtils.DistPow2((float)diffPoint1.X, (float)diffPoint1.Y, x, y));
                if (dist < sensitivity)
                {
                    // The snapshot is in effect coordinates, so Move can add the converted mouse
                    // offset to it directly.
                    origMiddlePoint = colorEffect.MiddlePoint;
                    origStartPoint = colorEffect.StartPoint;
                    origEndPoint = colorEffect.EndPoint;

                    draggedPoint1 = true;

                    highlightPoint1 = true;
                    editorUC.Redraw();
                    return;

                }
            }

            // we must treat the second point if and only if the colorEffect.ContainsPoint2 == true

            if (colorEffect.ContainsPoint2)
            {

                float dist = MathF.Sqrt((float)MathUtils.DistPow2((float)diffPointB.X, (float)diffPointB.Y, x, y));
                if (dist < sensitivity)
                {
                    origMiddlePoint = colorEffect.MiddlePoint;
                    origStartPoint = colorEffect.StartPoint;
                    origEndPoint = colorEffect.EndPoint;

                    draggedPoint2 = true;

                    highlightPoint2 = true;
                    editorUC.Redraw();
                    return;

                }
            }

            // we must treat the third point if and only if the colorEffect.ContainsPoint3 == true

            if (colorEffect.ContainsPoint3)
            {

                float dist = MathF.Sqrt((float)MathUtils.DistPow2((float)diffPointC.X, (float)diffPointC.Y, x, y));
                if (dist < sensitivity)
                {
                    origMiddlePoint = colorEffect.MiddlePoint;
                    origStartPoint = colorEffect.StartPoint;
                    origEndPoint = colorEffect.EndPoint;

                    draggedPoint3 = true;

                    highlightPoint3 = true;
                    editorUC.Redraw();
                    return;

                }
            }


            // we must treat the line 12 if and only if the colorEffect.ContainsPoint1 == true && colorEffect.ContainsPoint2 == true

            if (colorEffect.ContainsPoint1 && colorEffect.ContainsPoint2)
            {

                // Unlike MousePreviewMove, the line tests here use the converted start and end
                // points rather than diffPointB and diffPointC, so each line reaches all the way
                // to its arrow tip.
                float dist = MathF.Sqrt((float)MathUtils.DistFromLinePow2((float)diffPoint1.X, (float)diffPoint1.Y,
                    (float)diffPoint2.X, (float)diffPoint2.Y,
                    x, y));

                if (dist < sensitivity)
                {
                    origMiddlePoint = colorEffect.MiddlePoint;
                    origStartPoint = colorEffect.StartPoint;
                    origEndPoint = colorEffect.EndPoint;

                    highlightLine12 = true;
                    draggedLine12 = true;


                    editorUC.Redraw();
                    return;
                }
            }

            // we must treat the line 13 if and only if the colorEffect.ContainsPoint1 == true && colorEffect.ContainsPoint3 == true

            if (colorEffect.ContainsPoint1 && colorEffect.ContainsPoint3)
            {

                float dist = MathF.Sqrt((float)MathUtils.DistFromLinePow2((float)diffPoint1.X, (float)diffPoint1.Y,
                    (float)diffPoint3.X, (float)diffPoint3.Y,
                    x, y));

                if (dist < sensitivity)
                {
                    origMiddlePoint = colorEffect.MiddlePoint;
                    origStartPoint = colorEffect.StartPoint;
                    origEndPoint = colorEffect.EndPoint;

                    highlightLine13 = true;
                    draggedLine13 = true;


                    editorUC.Redraw();
                    return;
                }
            }

            // if the program gets to here then the user
            // has made a click not in any of our interest
            // points/lines

            base.MouseDown(x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);
        }
        /// <summary>
        /// Acts only while the left button is held. Highlights are cleared so the dragged handle
        /// shows SELECTION_COLOR, and Move re-applies the effect from the snapshot with remember
        /// set to false.
        /// </summary>
        public override void MouseMove(float x, float y, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (!isLeftButtonPressed)
                return;

            highlightPoint1 = false;
            highlightPoint2 = false;
            highlightPoint3 = false;
            highlightLine12 = false;
            highlightLine13 = false;

            // Mouse coordinates are mapped into effect space before Move, matching the space of
            // the snapshot.
            if (Move(InvConvertPointX(x), InvConvertPointY(y), isCtrlPressed, false))
                return;

            base.MouseMove(x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);
        }

        /// <summary>
        /// Finishes a drag by calling Move once more with remember set to true, the only call that
        /// passes true to ExecuteCommand. It then clears all drag and highlight flags and the press
        /// position. With no handle grabbed it only forwards to the base. If isLeftButtonPressed is
        /// false it returns at once, and nothing is cleared.
        /// </summary>
        public override void MouseUp(float x, float y, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (!isLeftButtonPressed)
                return;
            // if there were no moves carried out, then
            //  call the base method and return

            if (!draggedPoint1 && !draggedPoint2 && !draggedPoint3 && !draggedLine12 && !draggedLine13)
            {
                base.MouseUp(x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                return;
            }

            // Now create the command that actually incorporates
            // the move into the color effect and executes it

            if (!Move(InvConvertPointX(x), InvConvertPointY(y), isCtrlPressed, true))
                base.MouseUp(x, y, isLeftButtonPressed, isRightButtonPressed, isCtrlPressed, isShiftPressed);


            // Cleared only after the final Move, because Move reads these flags to know what to
            // change.
            draggedPoint1 = false;
            draggedPoint2 = false;
            draggedPoint3 = false;
            draggedLine12 = false;
            draggedLine13 = false;


            highlightPoint1 = false;
            highlightPoint2 = false;
            highlightPoint3 = false;
            highlightLine12 = false;
            highlightLine13 = false;

            startMouseX = 0;
            startMouseY = 0;
        }

        /// <summary>
        /// Maps an effect point to editor coordinates. It flips X and/or Y as 1 − value when the
        /// element is inverted on that axis; for example, (0.2, 0.6) with only InvertX becomes
        /// (0.8, 0.6). It then hands the result and the element's Rect to
        /// MathUtils.LinearInterpolation.
        /// </summary>
        public Point ConvertPoint(Point point)
        {
            if (videoElement.InvertX)
            {

                if (videoElement.InvertY)
                    point = new Point(1 - point.X, 1 - point.Y);

                else
                    point = new Point(1 - point.X, point.Y);

            }

            else
            {

                if (videoElement.InvertY)
                    point = new Point(point.X, 1 - point.Y);

                else point = new Point(point.X, point.Y);
            }

            return MathUtils.LinearInterpolation(videoElement.Rect, point);
        }

	    /// <summary>
	    /// Turns an editor X into effect space. When InvertX is set it applies 1 − value to the
	    /// input, for example 0.3 becomes 0.7, then calls MathUtils.InvLinearInterpolation over
	    /// Rect.Left and Rect.Right.
	    /// </summary>
	    public float InvConvertPointX(float pointX)
        {
            if (videoElement.InvertX)
                pointX = 1 - pointX;

            return (float)MathUtils.InvLinearInterpolation(videoElement.Rect.Left, videoElement.Rect.Right, pointX);
        }

	    /// <summary>
	    /// Y counterpart of InvConvertPointX, using InvertY, Rect.Top and Rect.Bottom.
	    /// </summary>
	    public float InvConvertPointY(float pointY)
        {
            if (videoElement.InvertY)
                pointY = 1 - pointY;

            return (float)MathUtils.InvLinearInterpolation(videoElement.Rect.Top, videoElement.Rect.Bottom, pointY);
        }

	    /// <summary>
	    /// Builds the dragged state of the effect on a copy. The grabbed handle's points are set to
	    /// their snapshot values plus the offset between the current and pressed mouse positions,
	    /// both in effect space. The copy is sent to ExecuteCommand as a SetColorEffectAction for
	    /// this element's index in the edited scene. Points not set below keep the current effect's
	    /// values from CreateCopy.
	    /// </summary>
	    bool Move(float x, float y, bool isCtrlPressed, bool remember)
         {
            // No handle is grabbed, so there is nothing to change.
            if (!draggedPoint1 && !draggedPoint2 && !draggedPoint3 && !draggedLine12 && !draggedLine13)
                return false;

            var colorEffect = colorEffect2D.CurrentEffect;

            // The current effect object is not modified here; only the copy goes into the command.
            var newColorEffect = colorEffect.CreateCopy();


            // compute the lengths between the
            //  three points

            float lenMiddleToStart = (float)MathUtils.GetLength(origMiddlePoint, origStartPoint);

            float lenBetweenMiddleToEnd = (float)MathUtils.GetLength(origMiddlePoint, origEndPoint);

            // evaluate the distance
            float dxDist = x - InvConvertPointX(startMouseX);
            // Both offsets are differences of converted positions. For example, a press mapped to
            // x 0.40 and a current x of 0.50 give dxDist 0.10, so a middle point at X 0.30 moves
            // to 0.40.
            float dyDist = y - InvConvertPointY(startMouseY);

            // evaluate if the user moves an
            //  element we allow moving

            bool moved = false;


            // Grabbing the middle translates all three points together.
            if (draggedPoint1)
            {
                newColorEffect.MiddlePoint = new Point(origMiddlePoint.X + dxDist, origMiddlePoint.Y + dyDist);
                newColorEffect.StartPoint = new Point(origStartPoint.X + dxDist, origStartPoint.Y + dyDist);
                newColorEffect.EndPoint = new Point(origEndPoint.X + dxDist, origEndPoint.Y + dyDist);

                moved = true;
            }

            else if (draggedPoint2)
            {

                newColorEffect.StartPoint = new Point(origStartPoint.X + dxDist, origStartPoint.Y + dyDist);

                // The end point follows the start. The new start is rotated about the original
                // middle by the angle GetAngleAbsolute reports for end, middle, start. That offset
                // from the middle is then given the original middle-to-end length.
                float angle = (float)MathUtils.GetAngleAbsolute(origEndPoint, origMiddlePoint, origStartPoint);

                newColorEffect.EndPoint = MathUtils.GetVectorWithLength(
                    MathUtils.Rotate(newColorEffect.StartPoint, origMiddlePoint, angle) - origMiddlePoint,
                    lenBetweenMiddleToEnd) + origMiddlePoint;

                moved = true;
            }

            else if (draggedPoint3)
            {
                newColorEffect.EndPoint = new Point(origEndPoint.X + dxDist, origEndPoint.Y + dyDist);

                // we need to modify the start point in the
                // case if it is a circle effect

                if (colorEffect is CircleEffect)
                {

                    // Only a CircleEffect ties the start to the moved end in the same way, using
                    // lenMiddleToStart. For other effects the start keeps its current value.
                    float angle = (float)MathUtils.GetAngleAbsolute(origStartPoint, origMiddlePoint, origEndPoint);

                    newColorEffect.StartPoint = MathUtils.GetVectorWithLength(
                        MathUtils.Rotate(newColorEffect.EndPoint, origMiddlePoint, angle) - origMiddlePoint,
                        lenMiddleToStart) + origMiddlePoint;

                }

                moved = true;
            }
            else if (draggedLine12)
            {
                // For a CircleEffect, grabbing either line moves the whole effect. Otherwise only
                // the line's two points move, and the third keeps its current value.
                if (colorEffect is CircleEffect)
                {
                    newColorEffect.MiddlePoint = new Point(origMiddlePoint.X + dxDist, origMiddlePoint.Y + dyDist);
                    newColorEffect.StartPoint = new Point(origStartPoint.X + dxDist, origStartPoint.Y + dyDist);
                    newColorEffect.EndPoint = new Point(origEndPoint.X + dxDist, origEndPoint.Y + dyDist);
                }
                else
                {

                    newColorEffect.MiddlePoint = new Point(origMiddlePoint.X + dxDist, origMiddlePoint.Y + dyDist);
                    newColorEffect.StartPoint = new Point(origStartPoint.X + dxDist, origStartPoint.Y + dyDist);
                }

                moved = true;

            }

            else if (draggedLine13)
            {
                // Same rule as for the middle-to-start line, with the end point moving alongside
                // the middle.
                if (colorEffect is CircleEffect)
                {
                    newColorEffect.MiddlePoint = new Point(origMiddlePoint.X + dxDist, origMiddlePoint.Y + dyDist);
                    newColorEffect.StartPoint = new Point(origStartPoint.X + dxDist, origStartPoint.Y + dyDist);
                    newColorEffect.EndPoint = new Point(origEndPoint.X + dxDist, origEndPoint.Y + dyDist);
                }
                else
                {

                    newColorEffect.MiddlePoint = new Point(origMiddlePoint.X + dxDist, origMiddlePoint.Y + dyDist);
                    newColorEffect.EndPoint = new Point(origEndPoint.X + dxDist, origEndPoint.Y + dyDist);
                }

                moved = true;
            }

            if (moved)
            {
                // The command addresses the element by its position in the edited scene's Elements
                // list.
                var scene = ApplicationController.GetInstance().Context.VideoSceneForEdit;

                int index = scene.Elements.IndexOf(VideoElement);

                // remember is false during MouseMove and true on MouseUp.
                editorContext.EditorWindow.WindowContext.ExecuteCommand(new SetColorEffectAction(index, newColorEffect),
                                                        remember);
            }

            return false;
        }

        /// <summary>
        /// Draws the handles after the base foreground: first the lines from the middle toward each
        /// arrow, then the middle circle, then the arrows, so the circle and arrows sit on top of
        /// the lines. Each part uses the highlight colour if hovered, else the selection colour if
        /// dragged, else the normal colour.
        /// </summary>
        public override void DrawForeground(SkiaSharp.SKCanvas canvas)
        {
            base.DrawForeground(canvas);

            if (colorEffect2D == null)
                return;

            var colorEffect = colorEffect2D.CurrentEffect;

            Point diffPoint1 = ConvertPoint(colorEffect.MiddlePoint);
            Point diffPoint2 = ConvertPoint(colorEffect.StartPoint);
            Point diffPoint3 = ConvertPoint(colorEffect.EndPoint);


            // compute the sizes

            float sizer = (float)editorContext.EditorWindow.InvProjH(editorContext.EditorWindow.WindowContext.PointSize) * 1.2f;



            //--------------------------------------
            // draw the shape

            Point unitVect = MathUtils.GetNormalizedVector(new Point(diffPoint2.X - diffPoint1.X, diffPoint2.Y - diffPoint1.Y));
            // The lines end at diffPointB and diffPointC, one arrow size short of the points, so
            // each stroke ends inside its arrowhead rather than at the tip.
            Point diffPointB = new Point(diffPoint2.X - unitVect.X * sizer, diffPoint2.Y - unitVect.Y * sizer);


            unitVect = MathUtils.GetNormalizedVector(new Point(diffPoint3.X - diffPoint1.X, diffPoint3.Y - diffPoint1.Y));
            Point diffPointC = new Point(diffPoint3.X - unitVect.X * sizer, diffPoint3.Y - unitVect.Y * sizer);


            // SKPaint's default style is Fill, so this paint fills the middle circle and the solid
            // end arrow. DrawLine still strokes with StrokeWidth regardless of that style.
            using var linePaint = new SkiaSharp.SKPaint();

            linePaint.IsAntialias = true;

            // set the width for the line

            linePaint.StrokeWidth = sizer / 2.0f;

            if (colorEffect.ContainsPoint2)
            {

                // determine the color

                if (highlightLine12)
                    linePaint.Color = HIGHLIGHT_COLOR;

                else if (draggedLine12)
                    linePaint.Color = SELECTION_COLOR;

                else linePaint.Color = COLOR;


                canvas.DrawLine(new SkiaSharp.SKPoint((float)diffPoint1.X, (float)diffPoint1.Y),
                    new SkiaSharp.SKPoint((float)diffPointB.X, (float)diffPointB.Y), linePaint);
            }

            if (colorEffect.ContainsPoint3)
            {

                // determine the color

                if (highlightLine13)
                    linePaint.Color = HIGHLIGHT_COLOR;

                else if (draggedLine13)
                    linePaint.Color = SELECTION_COLOR;

                else linePaint.Color = COLOR;


                canvas.DrawLine(new SkiaSharp.SKPoint((float)diffPoint1.X, (float)diffPoint1.Y),
                    new SkiaSharp.SKPoint((float)diffPointC.X, (float)diffPointC.Y), linePaint);
            }

            if (colorEffect.ContainsPoint1)
            {

                if (highlightPoint1)
                    linePaint.Color = HIGHLIGHT_COLOR;
                else if (draggedPoint1)
                    linePaint.Color = SELECTION_COLOR;
                else linePaint.Color = COLOR;

                // The middle point is a filled circle of radius sizer.
                canvas.DrawCircle((float)diffPoint1.X, (float)diffPoint1.Y, sizer, linePaint);
            }

            // For effects other than CircleEffect, the end is a solid arrow in the line colour.
            // For a CircleEffect it is drawn further down as an outlined arrow, like the start.
            if(!(colorEffect is CircleEffect))
            // treat the third point as an arrow
            {
                if (colorEffect.ContainsPoint3)
                {
                    if (highlightPoint3)
                        linePaint.Color = HIGHLIGHT_COLOR;
                    else if (draggedPoint3)
                        linePaint.Color = SELECTION_COLOR;
                    else linePaint.Color = COLOR;

                    // The direction runs from middle to end, so the tip points away from the
                    // middle.
                    FillArrow(canvas, linePaint, diffPoint3, new Point(diffPoint3.X - diffPoint1.X, diffPoint3.Y - diffPoint1.Y), sizer);

                }
            }

            // now treat the point 2 and, for a circle
            // effect, the point 3 as outlined arrows

            using var linePaint2 = new SkiaSharp.SKPaint();

            linePaint2.IsAntialias = true;

            // set the width for the line

            linePaint2.StrokeWidth = sizer / 3.0f;

            // An outlined arrow is filled first with a background colour, then its edges are drawn
            // over it in the line colour at sizer / 3 width.
            if (colorEffect.ContainsPoint2)
            {
                if (highlightPoint2)
                    linePaint2.Color = HIGHLIGHT_BACKGROUND_COLOR;
                else if (draggedPoint2)
                    linePaint2.Color = SELECTION_BACKGROUND_COLOR;
                else linePaint2.Color = BACKGROUND_COLOR;

                FillArrow(canvas, linePaint2, diffPoint2, new Point(diffPoint2.X - diffPoint1.X, diffPoint2.Y - diffPoint1.Y), sizer);

                if (highlightPoint2)
                    linePaint2.Color = HIGHLIGHT_COLOR;
                else if (draggedPoint2)
                    linePaint2.Color = SELECTION_COLOR;
                else linePaint2.Color = COLOR;

                DrawArrow(canvas, linePaint2, diffPoint2, new Point(diffPoint2.X - diffPoint1.X, diffPoint2.Y - diffPoint1.Y), sizer);

            }

            // Only a CircleEffect gets the outlined end arrow; other effects already received the
            // solid one above.
            if (colorEffect.ContainsPoint3 && colorEffect is CircleEffect)
            {
                if (highlightPoint3)
                    linePaint2.Color = HIGHLIGHT_BACKGROUND_COLOR;
                else if (draggedPoint3)
                    linePaint2.Color = SELECTION_BACKGROUND_COLOR;
                else linePaint2.Color = BACKGROUND_COLOR;

                FillArrow(canvas, linePaint2, diffPoint3, new Point(diffPoint3.X - diffPoint1.X, diffPoint3.Y - diffPoint1.Y), sizer);

                if (highlightPoint3)
                    linePaint2.Color = HIGHLIGHT_COLOR;
                else if (draggedPoint3)
                    linePaint2.Color = SELECTION_COLOR;
                else linePaint2.Color = COLOR;

                DrawArrow(canvas, linePaint2, diffPoint3, new Point(diffPoint3.X - diffPoint1.X, diffPoint3.Y - diffPoint1.Y), sizer);
            }

        }

        /// <summary>
        /// Outlines a triangular arrowhead with its tip at pt, pointing along vect. Copies of -vect
        /// are turned by +ANGLE and −ANGLE, normalised and scaled to 2 × arrowSize from pt; for
        /// example, arrowSize 3 puts both back corners 6 units from the tip. The three edges are
        /// drawn with DrawLine, which strokes whatever the paint's style.
        /// </summary>
        protected void DrawArrow(SKCanvas canvas, SKPaint paint, Point pt, Point vect, float arrowSize)
        {

            const float ANGLE = (float)(Math.PI / 6);

            float vectX = (float)-vect.X;
            float vectY = (float)-vect.Y;

            MathUtils.Rotate(ref vectX, ref vectY, ANGLE);

            float vectX2 = (float)-vect.X;
            float vectY2 = (float)-vect.Y;

            MathUtils.Rotate(ref vectX2, ref vectY2, -ANGLE);

            Point unitVect1 = MathUtils.GetNormalizedVector(new Point(vectX, vectY));

            unitVect1 = new Point(unitVect1.X * arrowSize * 2 + pt.X, unitVect1.Y * arrowSize * 2 + pt.Y);

            Point unitVect2 = MathUtils.GetNormalizedVector(new Point(vectX2, vectY2));

            unitVect2 = new Point(unitVect2.X * arrowSize * 2 + pt.X, unitVect2.Y * arrowSize * 2 + pt.Y);


            SKPoint[] pts = new SKPoint[3]
            { new SKPoint((float)pt.X, (float)pt.Y),
             new SKPoint((float)unitVect1.X, (float)unitVect1.Y),
             new SKPoint((float)unitVect2.X, (float)unitVect2.Y)};

            SKPath sPath = new SKPath();

            sPath.AddPoly(pts, true);

            canvas.DrawLine(pts[0], pts[1], paint);
            canvas.DrawLine(pts[0], pts[2], paint);
            canvas.DrawLine(pts[1], pts[2], paint);
        }

        /// <summary>
        /// Builds the same triangle as DrawArrow and draws it as a closed path, so with a
        /// Fill-style paint the head is solid. DrawForeground calls it before DrawArrow to give
        /// outlined arrows their interior.
        /// </summary>
        protected void FillArrow(SKCanvas canvas, SKPaint paint, Point pt, Point vect, float arrowSize)
        {
            const float ANGLE = (float)(Math.PI / 6);

            float vectX = (float)-vect.X;
            float vectY = (float)-vect.Y;

            MathUtils.Rotate(ref vectX, ref vectY, ANGLE);

            float vectX2 = (float)-vect.X;
            float vectY2 = (float)-vect.Y;

            MathUtils.Rotate(ref vectX2, ref vectY2, -ANGLE);

            Point unitVect1 = MathUtils.GetNormalizedVector(new Point(vectX, vectY));

            unitVect1 = new Point(unitVect1.X * arrowSize * 2 + pt.X, unitVect1.Y * arrowSize * 2 + pt.Y);

            Point unitVect2 = MathUtils.GetNormalizedVector(new Point(vectX2, vectY2));

            unitVect2 = new Point(unitVect2.X * arrowSize * 2 + pt.X, unitVect2.Y * arrowSize * 2 + pt.Y);


            SKPoint[] pts = new SKPoint[3]
            { new SKPoint((float)pt.X, (float)pt.Y),
             new SKPoint((float)unitVect1.X, (float)unitVect1.Y),
             new SKPoint((float)unitVect2.X, (float)unitVect2.Y)};

            SKPath sPath = new SKPath();

            sPath.AddPoly(pts, true);

            canvas.DrawPath(sPath, paint);
        }
    }
}
