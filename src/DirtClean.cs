/*
 * Lets the player scrub a dish by painting a runtime copy of a dirt mask under the cursor, and
 * reports completion. Awake copies the base mask onto a new material for the dish renderer. Each
 * frame the button or use input is held, Update raycasts from mousePos into the dish, darkens the
 * green channel under the brush and recomputes cleanPercent. Completion comes from cleanPercent
 * reaching percentToClean or from the assist hold timer; either clears canClean, fires onClean and
 * stops the scrubbing sound. SetCleanMaterial later blanks the whole mask.
 */
using UnityEngine;
using System;
using System.Collections;

public class DirtClean : MonoBehaviour
{
    /// <summary>
    /// Raised at each completion, which happens once until canClean is set true again.
    /// </summary>
    public Action onClean;

    [Header("Rotation")]
    [SerializeField]
    private bool isRotating;
    [SerializeField]
    private float rotateSpeed = 20f;

    [Space]
    [SerializeField]
    private Texture2D dirtMaskBase;
    [SerializeField]
    private Texture2D brush;
    [SerializeField]
    private Material dirtMaskMaterial;
    [SerializeField]
    private MeshRenderer dishMeshRenderer;
    [SerializeField]
    private LayerMask dishMask;

    [Header("Cleaning")]
    [SerializeField]
    private float percentToClean = 10f;
    [SerializeField]
    private float cleanPercent;

    private Camera mainCamera;
    /// <summary>
    /// Runtime copy of dirtMaskBase that gets painted, so the base texture is only read.
    /// </summary>
    private Texture2D templateDirtMask;

    private long cleanPixelsCount;
    private long totalPixelsCount;

    /// <summary>
    /// Cleared on completion, and nothing in this class sets it back, so painting stays off until
    /// another component does.
    /// </summary>
    public bool canClean = true;

    private bool _isHoldingLMB;

    [SerializeField]
    private float _holdingTimeMax = 1.5f;

    private FMOD.Studio.EventInstance _cleanEventInstance;
    private bool _haveCleanEventInstance;

    private void Awake()
    {
        CreateTexture();
        // Width times height of the mask, used as the denominator of cleanPercent; CreateTexture
        // must run first.
        totalPixelsCount = templateDirtMask.GetPixels32().Length;
        mainCamera = Camera.main;
    }


    private void Update()
    {
        bool wasHoldingLMB = _isHoldingLMB;

        _isHoldingLMB = false;

        if (canClean)
        {
            if (Input.GetMouseButton(0) || PlayerInput.Instance.GetUseInput())
            {
                _isHoldingLMB = true;
                UpdateDirtMask();

                if (AppSettingsManager.Instance.appSettings.game.dishwasherAssist)
                {
                    // Hold time grows only with the assist setting on and is not cleared on
                    // release, so separate presses add up until completion or OnDisable.
                    _holdingTime += Time.deltaTime;
                }

                


                if (canClean && _holdingTime > _holdingTimeMax)
                {
                    _holdingTime = 0f;
                    canClean = false;
                    onClean?.Invoke();

                    if (_haveCleanEventInstance)
                    {
                        _cleanEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                        _haveCleanEventInstance = false;
                    }
                }


            }
        }
     

        // Sound starts on the frame a hold begins and stops on the frame it ends; once canClean is
        // false the hold flag stays false, so the following frame takes the stop branch.
        if (!wasHoldingLMB && _isHoldingLMB)
        {
            _haveCleanEventInstance = SoundManager.Instance.Play(SoundEvent.DishwasherDishClean, transform.position, out _cleanEventInstance);
        }
        else if (wasHoldingLMB && !_isHoldingLMB)
        {
            if (_haveCleanEventInstance)
            {
                _cleanEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _haveCleanEventInstance = false;
            }           
        }
        Rotate();
    }

    private void OnDisable()
    {
        if (_haveCleanEventInstance)
        {
            _cleanEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _haveCleanEventInstance = false;
        }

        _holdingTime = 0;
    }

    private void CreateTexture()
    {
        templateDirtMask = new Texture2D(dirtMaskBase.width, dirtMaskBase.height);
        templateDirtMask.SetPixels(dirtMaskBase.GetPixels());
        templateDirtMask.Apply();


        dirtMaskMaterial.SetTexture("_DirtMask", templateDirtMask);
        // The texture is set on the shared material before it is copied, so the renderer's own
        // instance carries the runtime mask.
        dishMeshRenderer.material = new Material(dirtMaskMaterial);
    }

    public Vector3 mousePos;
    private float _holdingTime;
    private void UpdateDirtMask()
    {
        RaycastHit hit;
        // mousePos is taken as a screen point and this class never writes it; only hits within 5
        // units on dishMask layers paint.
        if (Physics.Raycast(mainCamera.ScreenPointToRay(mousePos), out hit, 5f, dishMask))
        {
            Vector2 pixelUV = hit.textureCoord;

            // Centres the brush on the hit UV, e.g. UV x 0.5 on a 512-wide mask with a 64-wide
            // brush gives 256 - 32 = 224.
            int pixelX = (int)(pixelUV.x * templateDirtMask.width - (brush.width / 2));
            int pixelY = (int)(pixelUV.y * templateDirtMask.height - (brush.height / 2));


            for (int x = 0; x < brush.width; x++)
            {
                for (int y = 0; y < brush.height; y++)
                {
                    Color brushPixel = brush.GetPixel(x, y);

                    // Brush texels with green at 0.8 or more leave the mask untouched.
                    if (brushPixel.g >= 0.8f) { continue; }

                    Color currentPixel = templateDirtMask.GetPixel(pixelX + x, pixelY + y);
                    Color dirtPixel = new Color(0, currentPixel.g * brushPixel.g, 0);

                    // Only pixels still at green 0.4 or more are written and counted; one darkened
                    // but left at 0.4 or above is counted again on a later stroke.
                    if (currentPixel.g >= 0.4f)
                    {
                        templateDirtMask.SetPixel(pixelX + x, pixelY + y, dirtPixel);
                        cleanPixelsCount++;
                    }
                }
            }
            
            templateDirtMask.Apply();
            // Example: 50 counted pixels on a 10000-pixel mask gives 50 * 1000 / 10000 + 20 = 25.
            cleanPercent = (cleanPixelsCount * 1000f / totalPixelsCount) + 20;

            if (cleanPercent >= percentToClean)
            {
                _holdingTime = 0f;
                canClean = false;
                onClean?.Invoke();

                if (_haveCleanEventInstance)
                {
                    _cleanEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    _haveCleanEventInstance = false;
                }
            }
        }
    }

    private void Rotate()
    {
        if (isRotating)
        {
            transform.RotateAround(this.transform.position, Vector3.up, -rotateSpeed * Time.deltaTime);
        }
    }

    public void SetCleanMaterial()
    {
        StartCoroutine(SetCleanMaterialAfterDelay());
    }

    private IEnumerator SetCleanMaterialAfterDelay()
    {
        // After a 0.4 second wait, every pixel is multiplied by black, zeroing RGB while keeping
        // alpha.
        yield return new WaitForSeconds(0.4f);

        Color[] pixels = templateDirtMask.GetPixels();

        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] *= Color.black;
        }

        templateDirtMask.SetPixels(pixels);
        templateDirtMask.Apply();
    }
}
