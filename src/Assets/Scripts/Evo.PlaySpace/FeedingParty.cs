using System.Collections.Generic;

namespace Evo.PlaySpace
{
	/// <summary>
	/// Species of one player that feed together (e.g. a co-operation chain). They feed in turn, leader first:
	/// a member starts when the one before it finished (or, for trait pulses, when its pips were fired).
	/// </summary>
	public class FeedingParty
	{
		public List<PSSpecies> Party = new List<PSSpecies>();
		public bool IsPartyFeeding;
		public int MembersLeftToStartFeeding;

		private int _currentFeederIndex;

		public PSSpecies GetCurrentFeeder()
		{
			return Party[_currentFeederIndex];
		}

		public PSSpecies GetNextFeederInLine()
		{
			// With N members and M left to start, the next one is at index N - M. M = N gives 0,
			// the leader; M = 0 is past the end and throws.
			return Party[Party.Count - MembersLeftToStartFeeding];
		}

		public bool IsCurrentFeederLast()
		{
			return _currentFeederIndex == Party.Count - 1;
		}

		public void OnMemberFinishedFeeding()
		{
			_currentFeederIndex++;
		}

		public bool CanPartyFeed()
		{
			// Stays true until every member has finished. Once it is false, GetCurrentFeeder
			// throws.
			return _currentFeederIndex < Party.Count;
		}

		public bool IsFeedingThisBadge(PSSpecies badge)
		{
			return Party.Contains(badge);
		}
	}
}
