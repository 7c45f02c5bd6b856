/*
 * Reads and writes RectTransform edges, size and position, and classifies anchors into flags.
 * GetAnchorsType looks at each axis in turn, yielding one horizontal flag and one vertical flag
 * combined, or Custom. SetWidthHeight depends on that classification. SetAnchorsType changes the
 * anchors of one axis at a time.
 */
using System;
using com.syrorel.util.math;
using UnityEngine;

namespace com.syrorel.util
{
    public static class RectTransformExtensions
    {
        // Y depend Bottom and Top, left depend left and Right
        // Part = anchorsOffset + anchoredPosition
        public static float GetLeft(this RectTransform transform)
        {
            // offsetMin and offsetMax are the lower-left and upper-right corners, measured from
            // their anchors.
            return transform.offsetMin.x;
        }

        public static float GetRight(this RectTransform transform)
        {
            return transform.offsetMax.x;
        }

        public static float GetTop(this RectTransform transform)
        {
            return transform.offsetMax.y;
        }

        public static float GetBottom(this RectTransform transform)
        {
            return transform.offsetMin.y;
        }

        public static Vector2 GetLeftBottom(this RectTransform transform)
        {
            return transform.offsetMin;
        }

        public static Vector2 GetRightTop(this RectTransform transform)
        {
            return transform.offsetMax;
        }

        public static void SetRightTop(this RectTransform transform, Vector2 right_top)
        {
            transform.offsetMax = right_top;
        }

        public static void SetLeftBottom(this RectTransform transform, Vector2 left_bottom)
        {
            transform.offsetMin = left_bottom;
        }

        public static float GetWidth(this RectTransform transform)
        {
            return transform.rect.width;
        }

        public static void SetWidthHeight(this RectTransform transform, float width, float height)
        {
            var anchorsType = transform.GetAnchorsType();
            // With both anchors at one centred point, sizeDelta equals the rect size.
            if (anchorsType == (AnchorsType.Center | AnchorsType.Middle))
            {
                transform.sizeDelta = new Vector2(width, height);
            }
            else
            {
                throw new NotImplementedException("have not finish code ");
            }
        }

        public static float GetHeight(this RectTransform transform)
        {
            return transform.rect.height;
        }

        /// <summary>
        /// Horizontal and vertical flags use separate bits, so one of each can be combined; Custom
        /// is 0.
        /// </summary>
        [Flags]
        public enum AnchorsType
        {
            Custom = 0,
            Top = 1,
            Middle = 2,
            Bottom = 4,
            VerticalStretch = 8,
            Left = 16,
            Center = 32,
            Right = 64,
            HorizontalStretch = 128
        }

        public static AnchorsType GetAnchorsType(this RectTransform transform)
        {
            AnchorsType x, y;
            var min = transform.anchorMin;
            var max = transform.anchorMax;
            const float precisionTolerance = 0.005f;
            // min and max are compared with a tolerance, but the switch below needs the exact
            // values 0, 0.5 or 1; 0.499 falls to Custom.
            if (Math.Abs(min.x - max.x) < precisionTolerance)
            {
                switch (min.x)
                {
                    case 0:
                        x = AnchorsType.Left;
                        break;
                    case 0.5f:
                        x = AnchorsType.Center;
                        break;
                    case 1:
                        x = AnchorsType.Right;
                        break;
                    default:
                        x = AnchorsType.Custom;
                        break;
                }
            }
            else if (min.x == 0 && Math.Abs(max.x - 1) < precisionTolerance)
            {
                x = AnchorsType.HorizontalStretch;
            }
            else
            {
                x = AnchorsType.Custom;
            }

            // Any Custom axis makes the whole result Custom.
            if (x == AnchorsType.Custom) return AnchorsType.Custom;

            if (Math.Abs(min.y - max.y) < precisionTolerance)
            {
                switch (min.y)
                {
                    case 0:
                        y = AnchorsType.Bottom;
                        break;
                    case 0.5f:
                        y = AnchorsType.Middle;
                        break;
                    case 1:
                        y = AnchorsType.Top;
                        break;
                    default:
                        y = AnchorsType.Custom;
                        break;
                }
            }
            else if (min.y == 0 && Math.Abs(max.y - 1) < precisionTolerance)
            {
                y = AnchorsType.VerticalStretch;
            }
            else
            {
                y = AnchorsType.Custom;
            }

            if (y == AnchorsType.Custom) return AnchorsType.Custom;

            // Example: both anchors at (0.5, 0.5) give Center | Middle, value 34.
            return x | y;
        }

        public static void SetAnchorsType(this RectTransform transform, AnchorsType anchorsType)
        {
            // Takes a single flag only; a combined value such as Center | Middle reaches default
            // and throws, so call this once per axis.
            switch (anchorsType)
            {
                case AnchorsType.Top:
                    transform.anchorMin = new Vector2(transform.anchorMin.x, 1);
                    transform.anchorMax = new Vector2(transform.anchorMax.x, 1);
                    break;
                case AnchorsType.Middle:
                    transform.anchorMin = new Vector2(transform.anchorMin.x, 0.5f);
                    transform.anchorMax = new Vector2(transform.anchorMax.x, 0.5f);
                    break;
                case AnchorsType.Bottom:
                    transform.anchorMin = new Vector2(transform.anchorMin.x, 0);
                    transform.anchorMax = new Vector2(transform.anchorMax.x, 0);
                    break;
                case AnchorsType.VerticalStretch:
                    transform.anchorMin = new Vector2(transform.anchorMin.x, 0);
                    transform.anchorMax = new Vector2(transform.anchorMax.x, 1);
                    break;
                case AnchorsType.Left:
                    transform.anchorMin = new Vector2(0, transform.anchorMin.y);
                    transform.anchorMax = new Vector2(0, transform.anchorMax.y);
                    break;
                case AnchorsType.Center:
                    transform.anchorMin = new Vector2(0.5f, transform.anchorMin.y);
                    transform.anchorMax = new Vector2(0.5f, transform.anchorMax.y);
                    break;
                case AnchorsType.Right:
                    transform.anchorMin = new Vector2(1, transform.anchorMin.y);
                    transform.anchorMax = new Vector2(1, transform.anchorMax.y);
                    break;
                case AnchorsType.HorizontalStretch:
                    transform.anchorMin = new Vector2(0, transform.anchorMin.y);
                    transform.anchorMax = new Vector2(1, transform.anchorMax.y);
                    break;
                case AnchorsType.Custom:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(anchorsType), anchorsType, null);
            }
        }

        public static void SetHorizontalMiddle(this RectTransform transform)
        {
            // Sets a zero horizontal offset from the anchor reference point and keeps y.
            transform.anchoredPosition = new Vector2(0f, transform.anchoredPosition.y);
        }

        public static void SetVerticalMiddle(this RectTransform transform)
        {
            transform.anchoredPosition = new Vector2(transform.anchoredPosition.x, 0f);
        }

        public static void SetHorizontalAndVerticalMiddle(this RectTransform transform)
        {
            transform.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Horizontally use prececnt [0f,1f] to fill the range of rangeRect.[auto  Remap().]
        /// Although this component has it's own anchor.The anchor still can not working.
        /// </summary>
        public static void SetHorizontalPercentOfRange(this RectTransform transform, RectTransform rangeRect,
            float prececnt)
        {
            // The range spans minX to maxX, which extends past the range width by half of this
            // rect's width on each side; e.g. width 200 and self 20 give -10 to 210.
            var width = rangeRect.GetWidth();
            var selfWidth = transform.GetWidth();

            var minX = -selfWidth * 0.5f;

            var maxX = width + selfWidth * 0.5f;

            // Only the world-space x changes; y and z keep their current values.
            var newPosition = transform.position;

            newPosition.x = MathLibrary.Remap(prececnt, 0f, 1f, minX, maxX);

            transform.position = newPosition;
        }
    }
}
