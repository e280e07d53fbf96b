using UnityEngine;
/*
 * descripción: contiene la lógica del objeto padre de la aparición de la recompensa de la caja.
 * */ 
public class ShopOpenBoxController : MonoBehaviour {

    // --- ATRIBUTOS -----------------------------------------------------------

    
    [HideInInspector]
    public bool animationFinished = false;

    // Sonido de fondo de la apertura de la caja.
    public AudioSource backgroundSound = null;

    // --- METODOS -------------------------------------------------------------

    // Silencia la música y lanza el sonido de fondo.
    private void Start() {        
       
        // Music is muted only if enabled. OnDestroy unmutes under the same check, read again at
        // destruction time.
        bool music = InstanceManager.SettingsManager.IsMusicEnabled();
        if (music) {
            InstanceManager.AudioManager.MuteMusic();
        }

        if ( backgroundSound != null ) {
            backgroundSound.Play();
        }
    }

    // Marca el momento de desmontar la escena.
    private void OnDestroy () {
        // Unlike Start, AudioManager is checked for null here, since OnDestroy can run while
        // managers are being torn down.
        if ( InstanceManager.AudioManager != null)
        {
            bool music = InstanceManager.SettingsManager.IsMusicEnabled();
            if (music)
            {
                InstanceManager.AudioManager.UnMuteMusic();
            }
        }

        // The source is stopped before the reference is dropped, so the sound does not outlive the
        // box.
        if ( backgroundSound != null ) {
            backgroundSound.Stop();
            backgroundSound = null;
        }
    }

    // Muestra la  explosión de partículas.
    public void ShowExplosion() {

        // Activo la animación del flash.
        UISceneController.Instance.ShowExplosionParticle();

        // Lanzo el sonido.
        InstanceManager.AudioManager.PlayClip("sfx/Tienda_Flash", 1);
    }

    // Abre la caja y marca la animacion como acabada.
    public void OpenBox() {

        // Marco la animacion como acabada.
        animationFinished = true;

        // Solicito la aparición de los popups de la recompensas.
        UISceneController.Instance.OpenPopupPackRewards();
    }
    public void PlayIdleSound()  {
        InstanceManager.AudioManager.PlayClip("sfx/Tienda_Balanceo caja", 1);
    }

    public void PlayOpenSound () {
        InstanceManager.AudioManager.PlayClip("sfx/Tienda_Palanca", 1);
        // Both clips start in the same call and play together.
        InstanceManager.AudioManager.PlayClip("sfx/Tienda_Sierras", 1);
    }

    public void PlayDoorBrokenSound() {
        InstanceManager.AudioManager.PlayClip("sfx/Tienda_Puerta rota", 1);
    }
}
