/*
 * Throws cover and tracks one recall per turn. StartOfTurn grants a recall when the user has
 * ThrowCoverRetrieve, and ConfigureThrowable marks the thrown cover recallable if a recall
 * remains, then uses it up. It also passes the CoverImpact and ThrowCoverExplode perks and the
 * user's id to the cover. The counter is saved and loaded so it survives a reload within a turn.
 */
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.People;
using Wizards.SaveSystem;

[CreateAssetMenu(menuName = "Abilities/ThrowCover")]
public class ThrowCover : ThrowThrowable
{
	public int recallUsesLeftThisTurn;

	protected override void ConfigureThrowable(Throwable throwable)
	{
		base.ConfigureThrowable(throwable);
		Dev.Log("ThrowRecall", user, "configuring recallUsesLeftThisTurn", recallUsesLeftThisTurn);
		bool _recallable = recallUsesLeftThisTurn > 0;
		Dev.Log("ThrowRecall", user, "configuring _recallable", _recallable);

		(throwable as ThrowableCover).OnThrown( user.HasSpecialPerk( "CoverImpact" ),
						 user.HasSpecialPerk( "ThrowCoverExplode" ),
						 _recallable,
						 user.InstanceID);

		// Zeroed after every throw, so only the first throw in a turn can be recallable.
		recallUsesLeftThisTurn = 0;
	}

	public override void StartOfTurn()
	{
		base.StartOfTurn();

		if (user.HasSpecialPerk("ThrowCoverRetrieve"))
			recallUsesLeftThisTurn = 1;

		Dev.Log("ThrowRecall", user, "StartOfTurn", recallUsesLeftThisTurn);
	}

	public override void SaveData(IDataBlockRecorder _writer)
	{
		base.SaveData(_writer);
		_writer.WriteData("recallUsesLeftThisTurn", recallUsesLeftThisTurn);
	}

	public override void LoadData(DataBlock _data)
	{
		base.LoadData(_data);
		// Keeps the current value when the saved block lacks the key.
		recallUsesLeftThisTurn = _data.GetIntValueOrDefault("recallUsesLeftThisTurn", recallUsesLeftThisTurn);
		Dev.Log("ThrowRecall", user, "LoadData", recallUsesLeftThisTurn);
	}
}
