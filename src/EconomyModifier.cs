/*
 * Holds per-resource amounts for subclasses; the interface members are implemented explicitly and
 * do nothing.
 */
using UnityEngine;

public interface IEconomyModifier
{
    void ShowModificationAt(GameObject obj);
    void ShowModificationAtGUI();
}

public class EconomyModifier : MonoBehaviour, IEconomyModifier
{
    public int[] amounts = new int[3];

    #region IEconomyModifier Members

    void IEconomyModifier.ShowModificationAt(GameObject obj)
    {
    }

    void IEconomyModifier.ShowModificationAtGUI()
    {
    }

    #endregion
}
