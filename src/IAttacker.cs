using UnityEngine;

// An attacker that can hold an ActionBase.AttackLocation: where it stands, and the call it gets
// when the owner of the spot dies.
public interface IAttacker
{
    Transform transform { get; }
    GameObject gameObject { get; }
    void TargetDeadEvent();
}
