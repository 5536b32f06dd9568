/*
 * Loads a scene by build index in the background and holds back activation for one second, so the
 * switch never happens sooner, then waits for the load to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScene : MonoBehaviour
{

    public void LoadScene(int sceneId)
    {
        StartCoroutine(LoadSceneAsync(sceneId));
    }

    IEnumerator LoadSceneAsync(int sceneId)
    {
        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneId);

        operation.allowSceneActivation = false;
        yield return new WaitForSeconds(1);
        operation.allowSceneActivation = true;
        yield return operation;

        while (!operation.isDone)
        {
            yield return null;
        }
    }
}
