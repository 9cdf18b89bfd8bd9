// Stand-in for the PowerPoint host's enumerations (Microsoft.Office.Interop.PowerPoint): only the
// members the add-in uses, plus the values the stand-in itself gives back.
namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSlideLayout
    {
        ppLayoutText = 2
    }

    public enum PpSlideShowState
    {
        ppSlideShowRunning = 1,
        ppSlideShowPaused = 2,
        ppSlideShowBlackScreen = 3,
        ppSlideShowDone = 5
    }

    public enum PpSelectionType
    {
        ppSelectionNone = 0,
        ppSelectionSlides = 1,
        ppSelectionShapes = 2,
        ppSelectionText = 3
    }

    public enum PpShapeFormat
    {
        ppShapeFormatPNG = 2
    }

    public enum PpAutoSize
    {
        ppAutoSizeNone = 0
    }

    public enum PpColorSchemeIndex
    {
        ppForeground = 2
    }

    public enum PpBorderType
    {
        ppBorderTop = 1,
        ppBorderLeft = 2,
        ppBorderBottom = 3,
        ppBorderRight = 4
    }

    public enum PpDirection
    {
        ppDirectionLeftToRight = 1
    }

    public enum PpBulletType
    {
        ppBulletUnnumbered = 1,
        ppBulletNumbered = 2
    }

    public enum PpNumberedBulletStyle
    {
        ppBulletStyleMixed = -2,
        ppBulletAlphaLCPeriod = 0,
        ppBulletAlphaUCPeriod = 1,
        ppBulletArabicPlain = 13,
        ppBulletArabicPeriod = 3,
        ppBulletAlphaLCParenBoth = 8,
        ppBulletAlphaLCParenRight = 4,
        ppBulletAlphaUCParenBoth = 10,
        ppBulletAlphaUCParenRight = 11
    }

    public enum PpParagraphAlignment
    {
        ppAlignLeft = 1,
        ppAlignCenter = 2
    }

    public enum MsoAnimEffect
    {
        msoAnimEffectAppear = 1,
        msoAnimEffectFly = 2,
        msoAnimEffectFade = 10,
        msoAnimEffectBounce = 26,
        msoAnimEffectFlashBulb = 117
    }

    public enum MsoAnimTriggerType
    {
        msoAnimTriggerOnPageClick = 1,
        msoAnimTriggerWithPrevious = 2,
        msoAnimTriggerAfterPrevious = 3
    }

    public enum MsoAnimDirection
    {
        msoAnimDirectionTop = 1,
        msoAnimDirectionTopRight = 7,
        msoAnimDirectionBottomRight = 8,
        msoAnimDirectionBottomLeft = 9,
        msoAnimDirectionTopLeft = 10
    }

    public enum MsoAnimateByLevel
    {
        msoAnimateLevelNone = 0
    }
}
