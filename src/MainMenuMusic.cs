using UnityEngine;

public class MainMenuMusic : MonoBehaviour
{
    public AudioSource audioSource;
    public float targetVolume;
    public float smoothVolume;
    // Start is called before the first frame update
    void Start()
    {
        audioSource.volume = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        audioSource.volume = Mathf.Lerp(audioSource.volume, targetVolume, (Time.deltaTime * smoothVolume));
    }
}
