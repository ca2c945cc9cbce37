/*
 * Holds a flag for activating a hot spot plus three flags marking whether it affects Pop, BS and
 * traits, each set once by the constructor.
 */
namespace Evo.PlaySpace
{
    public class HotSpotSetActiveInfo
    {
        public bool Activate = false;
        public bool AffectsPop = false;
        public bool AffectsBS = false;
        public bool AffectsTraits = false;
        
        public HotSpotSetActiveInfo( bool activate, bool affectsPop, bool affectsBS, bool affectsTraits)
        {
            Activate = activate;
            AffectsBS = affectsBS;
            AffectsPop = affectsPop;
            AffectsTraits = affectsTraits;
        }
    }
}
