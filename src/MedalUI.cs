/*
 * Shows one medal's count; a copied material lets each cell set its own silhouette flag, which is
 * 1 when none are earned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MedalUI : MonoBehaviour
{
	public Image medalImage;

	public TextMeshProUGUI medalCountText;

	private void Awake()
	{
		this.medalImage.material = new Material(this.medalImage.material);
	}

	public void SetCount(int amount)
	{
		this.medalCountText.text = amount.ToString();
		this.medalCountText.gameObject.SetActive(amount > 0);
		this.medalImage.material.SetFloat("_Silhoutte", (amount <= 0) ? 1f : 0f);
	}
}
