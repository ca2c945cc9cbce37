/*
 * Help page. Tutorial buttons select a tutorial sequence by index, starting at part 0 in the
 * Pastoral biome, and then load the play space. The other buttons open external community pages in
 * the system browser.
 */
using UnityEngine;

namespace Evo.FieldGuide
{
	public class FieldGuideHelp : FieldGuidePages
	{
		public const string DISCORD_ADDRESS = "https://discord.gg/INVITE_CODE";
		public const string FORUM_ADDRESS = "https://forum.example";

		public void OnTutorialClick(int tutorialToLoad)
		{
			// All selection fields are set before LoadPlaySpace is called.
			PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.Tutorial;
			PlatformManager.Instance.SelectedSequenceIndex = tutorialToLoad;
			PlatformManager.Instance.SelectedSequencePart = 0;
			PlatformManager.Instance.SelectedBiome = Biome.Pastoral;
			PlatformManager.Instance.LoadPlaySpace();
		}

		public void OnDiscordClick()
		{
			Application.OpenURL(DISCORD_ADDRESS);
		}

		public void OnForumClick()
		{
			Application.OpenURL(FORUM_ADDRESS);
		}
	}
}
