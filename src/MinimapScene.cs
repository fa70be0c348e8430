using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>The minimap scene: it gives the view its model, and Home goes back to the collection.</summary>
public class MinimapScene : MonoBehaviour
{
    [SerializeField] private MinimapView m_view;
    [SerializeField] private Button m_homeButton;

    private void Start()
    {
        m_view.ViewModel = new MinimapViewModel();
        m_homeButton.onClick.AddListener(() => SceneManager.LoadScene("Collection"));
    }
}
