/*
 * Stores view lengths and anchors and converts them between authored units, pixels and fractions
 * of a parent view. euWidth and euHeight hold a value with a unit type. They turn it into pixels
 * or into a fraction of the parent's width or height, using the parent's dimensions and the canvas
 * pixelRatio and dpiRatio. euAnchor maps anchor ratios from 0..1 to -1..1. CalculateOffset reads a
 * child's current transform and writes the result into offsetX and offsetY, which must be
 * non-null. CalculatePosition reads those offsets back to build a local position.
 */
using System;
using UnityEngine;
using Ixviro.V1_0;

[Serializable]
public class euWidth {
    /// <summary>
    /// Selects which formula every conversion below uses; SetFromNormalized keeps the type and
    /// rewrites only val.
    /// </summary>
    public euSizeType type;

    /*
     * Meaning of val depends on type:
       CanvasPixels and Inches scale by the canvas pixelRatio and dpiRatio,
       if type is PercentParentWidth, val is a percent of parent width
       if type is PercentParentHeight, val is a percent of parent height */
    public float val;

    public euWidth() {
        this.type = euSizeType.CanvasPixels;
        this.val = 0;
    }

    /// <summary>
    /// The int is cast with no range check, so a value matching no named unit makes GetNormalized
    /// and GetPixel return 0 and SetFromNormalized leave val unchanged.
    /// </summary>
    public euWidth(int typeInt, float valInput) {
        this.type = (euSizeType)typeInt;
        this.val = valInput;
    }

    /// <summary>
    /// Returns the length as a fraction of the parent width, which equals GetPixel divided by
    /// parent width; e.g. val 100 CanvasPixels, pixelRatio 2, width 800 gives 100 / 800 * 2 = 0.25,
    /// and GetPixel gives 200.
    /// </summary>
    public float GetNormalized(euBase parentView) {
        switch (this.type) {
            case euSizeType.CanvasPixels:
                return this.val / parentView.width * parentView.canvas.pixelRatio;
            case euSizeType.Inches:
                return this.val * parentView.canvas.dpiRatio / parentView.width;
            case euSizeType.PercentParentWidth:
                return this.val * 0.01f;
            case euSizeType.PercentParentHeight:
                return this.val * 0.01f * (parentView.height / parentView.width);
        }

        return 0;
    }

    /// <summary>
    /// Inverse of GetNormalized for the current type, so a normalized value written here reads back
    /// unchanged while the parent and canvas stay the same; e.g. 0.25 with width 800 and pixelRatio
    /// 2 stores 100.
    /// </summary>
    public void SetFromNormalized(euBase parentView, float normalized) {
        switch (this.type) {
            case euSizeType.CanvasPixels:
                this.val = normalized * parentView.width / parentView.canvas.pixelRatio;
                break;
            case euSizeType.Inches:
                this.val = normalized * parentView.width / parentView.canvas.dpiRatio;
                break;
            case euSizeType.PercentParentWidth:
                this.val = normalized * 100;
                break;
            case euSizeType.PercentParentHeight:
                this.val = normalized * 100 * (parentView.width / parentView.height);
                break;
        }
    }

    /// <summary>
    /// Pixel length; percent types take their base from the parent dimension the type names, not
    /// from the axis of this class.
    /// </summary>
    public float GetPixel(euBase parentView) {
        switch (this.type) {
            case euSizeType.CanvasPixels:
                return this.val * parentView.canvas.pixelRatio;
            case euSizeType.Inches:
                return this.val * parentView.canvas.dpiRatio;
            case euSizeType.PercentParentWidth:
                return this.val * 0.01f * parentView.width;
            case euSizeType.PercentParentHeight:
                return this.val * 0.01f * parentView.height;
        }

        return 0;
    }
}

[Serializable]
public class euHeight {
    public euSizeType type;

    /*
     * Meaning of val depends on type:
       CanvasPixels and Inches scale by the canvas pixelRatio and dpiRatio,
       if type is PercentParentWidth, val is a percent of parent width
       if type is PercentParentHeight, val is a percent of parent height */
    public float val;

    public euHeight() {
        this.type = euSizeType.CanvasPixels;
        this.val = 0;
    }

    public euHeight(int typeInt, float valInput) {
        this.type = (euSizeType)typeInt;
        this.val = valInput;
    }

    /// <summary>
    /// Mirror of euWidth.GetNormalized with height as the base; a PercentParentWidth value is
    /// rescaled by width / height to become a fraction of height.
    /// </summary>
    public float GetNormalized(euBase parentView) {
        switch (this.type) {
            case euSizeType.CanvasPixels:
                return this.val / parentView.height * parentView.canvas.pixelRatio;
            case euSizeType.Inches:
                return this.val * parentView.canvas.dpiRatio / parentView.height;
            case euSizeType.PercentParentWidth:
                return this.val * 0.01f * (parentView.width / parentView.height);
            case euSizeType.PercentParentHeight:
                return this.val * 0.01f;
        }

        return 0;
    }

    /// <summary>
    /// Inverse of GetNormalized here; PercentParentWidth multiplies by height / width to turn a
    /// fraction of height back into a percent of width.
    /// </summary>
    public void SetFromNormalized(euBase parentView, float normalized) {
        switch (this.type) {
            case euSizeType.CanvasPixels:
                this.val = normalized * parentView.height / parentView.canvas.pixelRatio;
                break;
            case euSizeType.Inches:
                this.val = normalized * parentView.height / parentView.canvas.dpiRatio;
                break;
            case euSizeType.PercentParentWidth:
                this.val = normalized * 100 * (parentView.height / parentView.width);
                break;
            case euSizeType.PercentParentHeight:
                this.val = normalized * 100;
                break;
        }
    }

    public float GetPixel(euBase parentView) {
        switch (this.type) {
            case euSizeType.CanvasPixels:
                return this.val * parentView.canvas.pixelRatio;
            case euSizeType.Inches:
                return this.val * parentView.canvas.dpiRatio;
            case euSizeType.PercentParentWidth:
                return this.val * 0.01f * parentView.width;
            case euSizeType.PercentParentHeight:
                return this.val * 0.01f * parentView.height;
        }

        return 0;
    }
}

[Serializable]
public class euSize {
    public euWidth width;
    public euHeight height;
}

[Serializable]
public class euAnchor {
    /// <summary>
    /// Each of the nine named grid types picks the same ratio for parent and self; Origin pins both
    /// anchor points to zero, and any other type falls back to the parent and self vectors.
    /// </summary>
    public euAnchorType type;

    /// <summary>
    /// Custom anchor ratio on the parent, 0..1 per axis, read only when type is not a named grid
    /// type.
    /// </summary>
    public Vector3 parent;

    public Vector3 self;

    /// <summary>
    /// Offset of the child's anchor point from the parent's, kept in whatever unit each already
    /// has.
    /// </summary>
    public euWidth offsetX;
    public euHeight offsetY;

    public euAnchor() {
    }

    private Vector3 GetAnchorInNormalizedCoordinate(euBase target, Vector3 ratio) {
        //this is center based coordinate in unity for all 9 grids!
        if (this.type == euAnchorType.Origin) {
            return Vector3.zero;
        }
        else {
            // Maps ratio 0..1 to -1..1, so TopRight (1,1,0) becomes (1,1,-1); z is overwritten or
            // ignored by both callers.
            Vector3 anchorPosIdeal = new Vector3(ratio.x * 2 - 1, ratio.y * 2 - 1, ratio.z * 2 - 1);

            return anchorPosIdeal;
        }
    }

    /// <summary>
    /// Returns this.parent for Origin too, but GetAnchorInNormalizedCoordinate returns zero for
    /// Origin before the ratio is used.
    /// </summary>
    Vector3 GetParentAnchor() {
        if (this.type == euAnchorType.Center) {
            return new Vector3(0.5f, 0.5f, 0.0f);
        }
        else if (this.type == euAnchorType.TopLeft) {
            return new Vector3(0.0f, 1.0f, 0.0f);
        }
        else if (this.type == euAnchorType.Top) {
            return new Vector3(0.5f, 1.0f, 0.0f);
        }
        else if (this.type == euAnchorType.TopRight) {
            return new Vector3(1f, 1f, 0.0f);
        }
        else if (this.type == euAnchorType.Right) {
            return new Vector3(1f, 0.5f, 0.0f);
        }
        else if (this.type == euAnchorType.BottomRight) {
            return new Vector3(1f, 0.0f, 0.0f);
        }
        else if (this.type == euAnchorType.Bottom) {
            return new Vector3(0.5f, 0.0f, 0.0f);
        }
        else if (this.type == euAnchorType.BottomLeft) {
            return new Vector3(0.0f, 0.0f, 0.0f);
        }
        else if (this.type == euAnchorType.Left) {
            return new Vector3(0.0f, 0.5f, 0.0f);
        }

        return this.parent;
    }

    public Vector3 GetSelfAnchor() {
        if (this.type == euAnchorType.Center) {
            return new Vector3(0.5f, 0.5f, 0.0f);
        }
        else if (this.type == euAnchorType.TopLeft) {
            return new Vector3(0.0f, 1.0f, 0.0f);
        }
        else if (this.type == euAnchorType.Top) {
            return new Vector3(0.5f, 1.0f, 0.0f);
        }
        else if (this.type == euAnchorType.TopRight) {
            return new Vector3(1.0f, 1.0f, 0.0f);
        }
        else if (this.type == euAnchorType.Right) {
            return new Vector3(1.0f, 0.5f, 0.0f);
        }
        else if (this.type == euAnchorType.BottomRight) {
            return new Vector3(1.0f, 0.0f, 0.0f);
        }
        else if (this.type == euAnchorType.Bottom) {
            return new Vector3(0.5f, 0.0f, 0.0f);
        }
        else if (this.type == euAnchorType.BottomLeft) {
            return new Vector3(0.0f, 0.0f, 0.0f);
        }
        else if (this.type == euAnchorType.Left) {
            return new Vector3(0.0f, 0.5f, 0.0f);
        }

        return this.self;
    }

    public void CalculateOffset(euBase parentView, euView childView) {
        Vector3 parentPos = GetAnchorInNormalizedCoordinate(parentView, GetParentAnchor());
        Vector3 childPos = GetAnchorInNormalizedCoordinate(childView, GetSelfAnchor());
        // Scale, rotate, then translate, moving the child's own anchor point into the parent's
        // -1..1 space.
        childPos = new Vector3(childPos.x * childView.root.localScale.x, childPos.y * childView.root.localScale.y, childPos.z * childView.root.localScale.z);
        childPos = childView.root.localRotation * childPos;
        childPos = childView.root.localPosition + childPos;

        Vector3 diff = childPos - parentPos;

        //scale the value due to normalized range: -1 to 1
        diff *= 0.5f;

        // Only x and y are stored, so any z difference is dropped.
        this.offsetX.SetFromNormalized(parentView, diff.x);
        this.offsetY.SetFromNormalized(parentView, diff.y);
    }

    /// <summary>
    /// Undoes CalculateOffset: with no child rotation and size equal to the child's localScale, it
    /// returns the localPosition that CalculateOffset read. E.g. TopLeft with size (0.5,0.5) and
    /// zero offsets gives (-1,1) - (-0.5,0.5) = (-0.5,0.5).
    /// </summary>
    public Vector3 CalculatePosition(euBase parentView, euBase childView, Vector3 size) {
        Vector3 parentPos = GetAnchorInNormalizedCoordinate(parentView, GetParentAnchor());
        Vector3 childPos = GetAnchorInNormalizedCoordinate(childView, GetSelfAnchor());
        // Uses the given size rather than the child's localScale, and applies no rotation.
        childPos = new Vector3(childPos.x * size.x, childPos.y * size.y, childPos.z * size.z);

        // Doubled because the -1..1 range is two units wide while normalized offsets are fractions
        // of one parent side.
        Vector3 offsetPos = new Vector3(this.offsetX.GetNormalized(parentView) * 2, this.offsetY.GetNormalized(parentView) * 2, 0);

        Vector3 newPos = parentPos + offsetPos - childPos;
        // Keeps the child's current depth, replacing the -1 that the anchor mapping gives z.
        newPos.z = childView.root.localPosition.z;
        return newPos;
    }
}
