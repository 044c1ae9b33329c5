/*
 * Writes both dropdowns' selected indices into a text label when the button handler runs, or shows
 * an error if the placeholder dropdown's value is below zero, which means nothing is chosen yet.
 */
using TMPro;
using UnityEngine;

public class DropdownSample : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;

    [SerializeField] private TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField] private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        if (dropdownWithPlaceholder.value < 0) 
        { 
            text.text = "Error: Please make a selection"; 
            return; 
        }

        text.text = "Selected values:\n";
        text.text += dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value;
    }
}
