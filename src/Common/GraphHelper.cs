/*
 * Returns the Y of a piecewise-linear curve at a given X. The method first looks for an exact
 * point match, then clamps to the end values outside the X range, and otherwise interpolates
 * between the two neighbouring points. It relies on the points being in ascending X order and the
 * list being non-empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// 图表相关帮助类
    /// </summary>
    public class GraphHelper
    {
        /// <summary>
        /// 获取扩增图库中线性相交的Y值
        /// </summary>
        /// <param name="sourceList"></param>
        /// <param name="currentX"></param>
        /// <returns></returns>
        public static double GetYCrossValue(List<Point> sourceList, double currentX)
        {
            //末端荧光的X值会因为第一副本的左边是负起点，导致末端检测出现点乱跳的问题
            var pointList = sourceList.Where(p => p.X == currentX);
            // An exact X match returns the first such point's Y with no interpolation.
            if (pointList.Count() > 0)
                return pointList.ElementAt(0).Y;

            // Left of the first point, the first Y is returned; right of the last point, the last
            // Y is.
            if (sourceList.First().X > currentX)
                return sourceList.First().Y;

            if (sourceList.Last().X < currentX)
                return sourceList.Last().Y;

            // p1 is the last point left of currentX and p2 is the point after it in the list;
            // given sorted points and no exact match, p2 lies right of currentX.
            Point p1 = sourceList.LastOrDefault(p => p.X < currentX);
            Point p2 = sourceList[sourceList.IndexOf(p1) + 1];

            if (p1.Y == p2.Y)
                return p1.Y;
            return getPointYValue(p1, p2, currentX);
        }

        /// <summary>
        /// 根据坐标点获取线性的中间比例值
        /// </summary>
        /// <param name="pointFrom"></param>
        /// <param name="pointTo"></param>
        /// <param name="currentX"></param>
        /// <returns></returns>
        private static double getPointYValue(Point pointFrom, Point pointTo, double currentX)
        {
            // Straight-line interpolation: from (1,10) to (3,30) at X=2 gives (2−1)×20/2+10 = 20.
            // p1 and p2 never share an X here, so the divisor is non-zero.
            return (currentX - pointFrom.X) * (pointTo.Y - pointFrom.Y) / (pointTo.X - pointFrom.X) + pointFrom.Y;
        }
    }
}
