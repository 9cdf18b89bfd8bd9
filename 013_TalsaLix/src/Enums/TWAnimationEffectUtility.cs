/*
 * Maps TWAnimationEffect values to PowerPoint interop animation effects. It also reports whether
 * an effect takes a direction, which only FlyIn does.
 */
using Microsoft.Office.Interop.PowerPoint;

namespace TalsaLix.Enums
{
    public static class TWAnimationEffectUtility
    {
        public static bool IsDirectional(TWAnimationEffect effect)
        {
            if (effect == TWAnimationEffect.FlyIn)
                return true;

            return false;
        }

        public static MsoAnimEffect GetMsoEffect(TWAnimationEffect effect)
        {
            switch (effect)
            {
                case TWAnimationEffect.Bounce:
                    return MsoAnimEffect.msoAnimEffectBounce;
                case TWAnimationEffect.FlyIn:
                    return MsoAnimEffect.msoAnimEffectFly;
                case TWAnimationEffect.Fade:
                    return MsoAnimEffect.msoAnimEffectFade;
                default:
                    // Any effect without its own case plays as a plain Appear.
                    return MsoAnimEffect.msoAnimEffectAppear;
            }
        }
    }
}
