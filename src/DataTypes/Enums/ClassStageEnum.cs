/*
 * Sixteen stage kinds; the pipeline tests expect one stage class per member, named exactly like
 * that member.
 */
namespace DataTypes.Enums
{
    /// <summary>
    /// 视觉单步类型
    /// </summary>
    public enum ClassStageEnum
    {
        ThresHold,
        Org,
        MedianBlur,
        MatchTPL,
        GaussianBlur,
        FitRectHV,
        FitRect,
        FitEllipse,
        FindContours,
        Erode,
        DrawContours,
        Dilate,
        Diff,
        Canny,
        Blur,
        SIFTMatcher,
    }
}
