/*
 * Each time the bundle is shown, enables the purchase button only if Purchaser reports the
 * premiumship1 product available, and shows its price.
 */
using UnityEngine;

public class MenuUI_EliteShipBundle : MonoBehaviour {

    public UIButton purchaseButton;
    public UILabel purchaseCost;

    void OnEnable()
    {
        RefreshButtonAppearance();
    }

    public void RefreshButtonAppearance()
    {
        purchaseButton.isEnabled = Purchaser.Instance.ProductAvailability("premiumship1");
        purchaseCost.text = Purchaser.Instance.GetProductPrice("premiumship1");
    }
}
