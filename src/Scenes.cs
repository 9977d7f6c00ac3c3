/*
 * Keeps one persistent scene loader: the first instance survives scene changes and later copies
 * destroy themselves. LoadScene runs the async load on that instance and, when a Loading object
 * exists, grows its line while loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Scenes : MonoBehaviour
{
    public static Scenes instance;

    void Start()
    {
        if (!instance)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
            Destroy(gameObject);
    }

    public void LoadScene(string scene)
    {
        StartCoroutine(LoadScene_(scene));
    }

    public static IEnumerator LoadScene_(string scene)
    {
        AsyncOperation asyn = SceneManager.LoadSceneAsync(scene);

        if (GameObject.Find("Loading"))
        {
            Transform line = GameObject.Find("Loading/Line").transform;

            while (!asyn.isDone)
            {
                // Progress is added to the x scale each frame, so the line keeps growing while
                // loading continues.
                line.localScale += Vector3.right * asyn.progress;
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
