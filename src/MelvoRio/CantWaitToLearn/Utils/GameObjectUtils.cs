/*
 * Creates a GameObject in a chosen scene. It briefly makes that scene active, because new objects
 * land in the active scene, then restores the previous active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public static class GameObjectUtils
    {
        public static GameObject CreateGameObjectInScene(string gameObjectName, Scene scene)
        {
            Scene currentActiveScene = SceneManager.GetActiveScene();

            SceneManager.SetActiveScene(scene);
            GameObject gameObject = new GameObject(gameObjectName);
            SceneManager.SetActiveScene(currentActiveScene);

            return gameObject;
        }
    }
}
