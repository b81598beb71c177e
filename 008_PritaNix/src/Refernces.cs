/*
 * A static constructor creates a ColorToneEffect, so this code references the
 * Microsoft.Expression.Media.Effects library.
 */
using Microsoft.Expression.Media.Effects;

namespace PritaNix
{
    public static class Refernces
    {
        static Refernces()
        {
            ColorToneEffect c = new ColorToneEffect();
        }
    }
}
