/*
 * Empty PropertyAttribute that only tags serialized fields for any property drawer bound to it.
 */
using UnityEngine;

namespace SoundManagerCode
{
    public class SoundBarAttribute : PropertyAttribute
    {
    
    }
}
