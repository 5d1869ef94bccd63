/*
 * Chain-lightning variant that, on effect, draws beam segments from the muzzle through each victim
 * in chain order and then damages and knocks back only the last victim. Its knockback strength is
 * the sum of every victim's distance to sourcePosition times kbPerDistance. Previews swap in a
 * computed knockback and restore the original afterwards.
 */
using UnityEngine;
using Wizards;

[CreateAssetMenu(menuName = "Abilities/Chain Pull")]
public class ChainPull : CustomChainLightning
{
    public int extraKBPerAlly;
    public float kbPerDistance;

    protected override void GameplayEffect(GridPosition _position)
    {
        DestroyPreviewBeams();
        if (currentVictims.Count > 0)
        {
            // Cleared so the first beam drawn in this pass becomes firstBolt.
            firstBolt = null;
            // The start point of the beam segment currently being drawn.
            Vector3 segmentStart = user.myMuzzle.transform.position - Dev.bulletOffset;

            for (int i = 0; i < currentVictims.Count; i++)
            {
                Dev.Log("Chaining", "victim", i.ToString());
                CreateImpactEffectAt(currentVictims[i].gridPosition);
                Vector3 thisSpot = currentVictims[i].transform.position;
                LineRenderer thisBolt = CreateBeamBetween(segmentStart, thisSpot, beamObject).GetComponent<LineRenderer>();

                if (firstBolt == null)
                {
                    firstBolt = thisBolt;
                }

                // Only the last victim in the chain takes damage and knockback; earlier ones get
                // beams and impact effects only.
                if (i == currentVictims.Count - 1)
                {
                    currentVictims[i].TakeDamageAndKnockback(damage,
                        PullStrength(),
                        currentVictims[i].gridPosition + (currentVictims[i].gridPosition - segmentStart.AsGridPosition()),
                        user);
                }

                // Each segment starts where the previous victim stands.
                segmentStart = thisSpot;
            }

            PlayUseSound();

            Vector3 dirForJolt = currentVictims[0].transform.position - user.transform.position;
            Managers.Camera.ScreenJolt(dirForJolt, joltMagnitude, joltDuration);
        }
        // Runs even when there are no victims, so the chain state is cleared on every call.
        ResetEverything();
    }

    /// <summary>
    /// E.g. victims 2 and 3 tiles from sourcePosition with kbPerDistance 1.2 give 6.0, rounded to
    /// 6.
    /// </summary>
    private int PullStrength()
    {
        float count = 0;
        for (int i = 0; i < currentVictims.Count; i++)
        {
            count += GridPosition.Distance(currentVictims[i].gridPosition, sourcePosition) * kbPerDistance;
        }

        return Mathf.RoundToInt(count);
    }

    private void PreviewPull(GridPosition _to, GridPosition _from)
    {
        Dev.Log("Pullpreview", "preview from and to", _from, _to);

        // Uses the same reflected origin as the real effect: _to plus (_to minus _from).
        NormalPreview(_to, _to + (_to - _from));
    }

    public virtual void NormalPreview(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        if (_targetPosition != GridPosition.NullGridPosition && _sourcePosition != GridPosition.NullGridPosition && CanTargetPositionFrom(_targetPosition, _sourcePosition))
        {
            Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Cursor, _targetPosition);
            Managers.Cursor.Set(CursorManager.CursorType.action);
            SignalAbilityUsePreview();
            TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition);
            if (target != null)
            {
                target.PreviewDamageAndKnockback(damage, knockback, _sourcePosition);
                SignalRetaliationPreviewForAttackOn(target);
            }
        }
    }

    private GridPosition LastVictimPosition()
    {
        if (currentVictims.Count > 0)
        {
            return currentVictims[currentVictims.Count - 1].gridPosition;
        }
        else
        {
            return user.gridPosition;
        }
    }

    public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        TargetableObject tempTarget = Dev.SolidTargetAtPosition(_targetPosition);
        int tempKB = knockback;
        // Preview strength is the current pull plus the distance from the last victim (or the user
        // when there are none) to the hovered tile, e.g. 6 + 3 = 9; the original value is restored
        // at the end.
        knockback = Mathf.RoundToInt(PullStrength() + GridPosition.Distance(LastVictimPosition(), _targetPosition));
        Dev.Log("Pullpreview", "kb is", knockback);
        // Tiles holding an already chained victim get no preview.
        if (!currentVictims.Contains(tempTarget))
        {
            // With no victims yet the pull is previewed from the caster's position, otherwise from
            // sourcePosition.
            if (currentVictims.Count == 0)
            {
                Dev.Log("Pullpreview", "n source, preview from user");
                PreviewPull(_targetPosition, _fromPosition);
            }
            else
            {
                Dev.Log("Pullpreview", "preview from source");
                PreviewPull(_targetPosition, sourcePosition);
            }
        }
        knockback = tempKB;
        
    }
}
