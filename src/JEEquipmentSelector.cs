/*
 * On Start, hides every child equipment item and shows the preselected ones. If hats are allowed,
 * it then picks at most one item per selected group by weighted random choice. emptyProbability
 * adds weight for picking nothing. A group that already has an active item gets nothing more.
 */
using UnityEngine;
using System.Collections.Generic;

public class JEEquipmentSelector : MonoBehaviour {

	public JEEquipmentItem.ItemGroupType[] selectedItemTypes;
	public List<JEEquipmentItem> activeEquipments;
	float emptyProbability = 1.0f;

	// Use this for initialization
	void Start () {
		if (this.emptyProbability < 0.0f)
			this.emptyProbability = 1.0f;
		JEEquipmentItem[] components = this.GetComponentsInChildren<JEEquipmentItem> (true);
		for (int i = 0; i < components.Length; i++) {
			components[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < activeEquipments.Count; i++) {
			activeEquipments[i].gameObject.SetActive(true);
		}

		if (!JEAutoAdaptiveQualitySettings.useHats)
			return;

		for (int j = 0; j < this.selectedItemTypes.Length; j++) {
			float totalProb = 0.0f;
			// The total weight comes back through the out parameter, with negative weights counted
			// as 1.
			List<JEEquipmentItem> itemsOfType = this.FindAllOfType(this.selectedItemTypes[j], components, out totalProb);
			if(itemsOfType.Count == 0)
				continue;
			totalProb += this.emptyProbability;
			if(totalProb > 0.0f){
				// The roll walks the items and subtracts each weight until it falls below one. For
				// weights 1 and 2 plus empty weight 1, the total is 4: a roll of 2.5 becomes 1.5
				// and picks the second item, while 3.5 ends at 0.5 and picks none.
				totalProb = UnityEngine.Random.Range(0.0f, totalProb);
				for(int i = 0; i < itemsOfType.Count; i++){
					float thisProb = itemsOfType[i].probability;
					if(thisProb < 0.0f)
						thisProb = 1.0f;
					if(totalProb < thisProb)
					{
						// Every item in this list has the same group, so once the group is active
						// no later item can be added either.
						if(activeEquipments.Find(r=>r.item == itemsOfType[i].item) == null)
						{
							this.activeEquipments.Add(itemsOfType[i]);
							itemsOfType[i].gameObject.SetActive(true);
							break;
						}
					}

					// Negative weights are subtracted as 1, matching how FindAllOfType summed
					// them.
					if(itemsOfType[i].probability < 0.0f)
						totalProb--;
					else
						totalProb-=itemsOfType[i].probability;
				}
			}else{
				// This is a uniform pick where the extra index past the list means nothing is
				// chosen.
				int idx = UnityEngine.Random.Range(0, itemsOfType.Count+1);
				if(idx < itemsOfType.Count && activeEquipments.Find(r=>r.item == itemsOfType[idx].item) == null)
				{
					this.activeEquipments.Add(itemsOfType[idx]);
					itemsOfType[idx].gameObject.SetActive(true);
				}
			}
		}
	}

	List<JEEquipmentItem> FindAllOfType(JEEquipmentItem.ItemGroupType itemGroup, JEEquipmentItem[] items, out float totalProb)
	{
		List<JEEquipmentItem> addedItems = new List<JEEquipmentItem> ();
		totalProb = 0.0f;
		for (int i = 0; i < items.Length; i++) {
			if(items[i].item == itemGroup)
			{
				addedItems.Add(items[i]);
				if(items[i].probability >= 0.0f)
					totalProb += items[i].probability;
				else
					totalProb += 1.0f;
			}
		}
		return addedItems;
	}
}
