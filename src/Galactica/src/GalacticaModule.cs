/*
 * Registers the mod with Everest; every lifecycle override is empty, so loading, initialization
 * and content loading add nothing to the base module.
 */
using Celeste.Mod;

namespace Galactica {
	public class GalacticaModule : EverestModule {
        public override void Load()
        {
            
        }

        public override void Unload()
        {

        }

        public override void Initialize()
        {
            
        }

        public override void LoadContent(bool firstLoad)
        {
            
        }
    }
}
