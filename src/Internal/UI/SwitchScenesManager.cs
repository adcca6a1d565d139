/*
 * Panel for switching between the example scenes. On Start it destroys its own GameObject when no
 * CalroraPlugin instance exists; otherwise it wires the show, close and scene buttons and hides
 * the button for the scene already open. Every scene load also resets Time.timeScale to 1. Leaving
 * the FrogRunner scene for another scene first destroys that scene's ad manager object and the
 * CalroraPlugin object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


namespace Calrora.Internal.UI
{
    public class SwitchScenesManager : MonoBehaviour
    {
        private const string ButtonExampleScene = "Button Example";
        private const string FrogrunnerExampleScene = "FrogRunner Example";
        private const string PaddleballExampleScene = "PaddleBall Example";
        private const string FrogRunnerAdManager = "Frog Runner Ad Manager";

        [SerializeField]
        private GameObject switchScenePanel;
        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private Button showButton;
        [SerializeField]
        private Button buttonExampleButton;
        [SerializeField]
        private Button frogRunnerExampleButton;
        [SerializeField]
        private Button paddleBallExampleButton;

        private ICalroraPlugin calroraPlugin;

        private void Start()
        {
            // With no plugin instance, the whole object is removed before any listener is added.
            if (CalroraPlugin.Instance == null)
            {
                Destroy(this.gameObject);
                return;
            }

            calroraPlugin = CalroraPlugin.Instance;

            closeButton.onClick.AddListener(Close);
            showButton.onClick.AddListener(Show);

            buttonExampleButton.onClick.AddListener(LoadButtonExampleScene);
            frogRunnerExampleButton.onClick.AddListener(LoadFrogRunnerScene);
            paddleBallExampleButton.onClick.AddListener(LoadPaddleBallScene);

            // Scenes are compared by name, so these constants must match the scene names exactly
            // for the current scene's button to be hidden.
            buttonExampleButton.gameObject.SetActive(SceneManager.GetActiveScene().name != ButtonExampleScene);
            frogRunnerExampleButton.gameObject.SetActive(SceneManager.GetActiveScene().name != FrogrunnerExampleScene);
            paddleBallExampleButton.gameObject.SetActive(SceneManager.GetActiveScene().name != PaddleballExampleScene);
        }

        /// <summary>
        /// Close and Show toggle the panel and the show button in opposite directions, so exactly
        /// one of them is visible.
        /// </summary>
        private void Close()
        {
            switchScenePanel.gameObject.SetActive(false);
            showButton.gameObject.SetActive(true);
        }

        private void Show()
        {
            switchScenePanel.gameObject.SetActive(true);
            showButton.gameObject.SetActive(false);
        }

        private void LoadButtonExampleScene()
        {
            DestroyFrogRunnerScene();
            SceneManager.LoadScene(ButtonExampleScene);
            // LoadScene switches scenes on the next frame, so this line still runs. timeScale is
            // global, so a game paused at 0 resumes at normal speed in the new scene.
            Time.timeScale = 1f;
        }

        private void LoadFrogRunnerScene()
        {
            // DestroyFrogRunnerScene is not needed here, because it acts only when FrogRunner is
            // already active, and this button is hidden in that scene.
            SceneManager.LoadScene(FrogrunnerExampleScene);
            Time.timeScale = 1f;
        }

        private void LoadPaddleBallScene()
        {
            DestroyFrogRunnerScene();
            SceneManager.LoadScene(PaddleballExampleScene);
            Time.timeScale = 1f;
        }

        private void DestroyFrogRunnerScene()
        {
            // Cleanup happens only when leaving FrogRunner, and it runs before LoadScene while
            // that scene is still the active one.
            if (SceneManager.GetActiveScene().name == FrogrunnerExampleScene)
            {
                Destroy(GameObject.Find(FrogRunnerAdManager));

                // The CalroraPlugin's whole GameObject is located by type and destroyed together
                // with the ad manager.
                var calroraPluginObject = FindObjectOfType<CalroraPlugin>();
                Destroy(calroraPluginObject?.gameObject);
            }
        }
    }
}
