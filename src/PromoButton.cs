/*
 * Shows a downloaded promotional image as a clickable widget. Present counts sessions in
 * PlayerPrefs and destroys the object in the first session, without objectToTexture, or when noAds
 * is 1. Otherwise it hides the renderers and starts FetchInfo alongside a two-second timeout.
 * FetchInfo downloads the texture, then a text file whose body is the link; any failed step
 * destroys the object, and success reveals the renderers and widget. OnClick opens the link and
 * marks it pressed.
 */
using UnityEngine;
using System.Collections;

public class PromoButton : MonoBehaviour {
	
	[System.Serializable] public class Promo {
		public PromoSpecification[] promoSpecifications;
	}

	[System.Serializable] public class PromoSpecification {
		[System.Serializable] public class PromoItem {
			public string productPageUrl;
			public string productThumbnailUrl;
		}
		public int appId;
		public int platformId;
		public PromoItem[] promoItems;
	}

	public GameObject objectToTexture;
	public string textureQueryUrl = "https://www.promo.example/crossPromo/icon_GAMENAME.png";
	public string destinationQueryUrl_and = "https://www.promo.example/crossPromo/url_GAMENAME_and.txt";
	public string destinationQueryUrl_ios = "https://www.promo.example/crossPromo/url_GAMENAME_ios.txt";
	/// <summary>
	/// Filled only after the link download succeeds; OnClick does nothing while it is still empty.
	/// </summary>
	private string destinationUrl = string.Empty;

	public GameObject widget;

	/// <summary>
	/// Cleared once the texture is applied; DestroyIfIncomplete reads it after its wait.
	/// </summary>
	private bool incomplete;

	public void Present(){
		
		if( !PlayerPrefs.HasKey( "numSessions" ) )
		{
			PlayerPrefs.SetInt( "numSessions", 1 );
		}
		else
		{
			PlayerPrefs.SetInt( "numSessions", PlayerPrefs.GetInt( "numSessions" ) + 1 );
		}

		if( !PlayerPrefs.HasKey( "promoLink" ) )
		{
			PlayerPrefs.SetString( "promoLink", string.Empty );
		}

		if( !PlayerPrefs.HasKey( "promoPressed" ) )
		{
			PlayerPrefs.SetInt( "promoPressed", 0 );
		}

		// The first call of Present sets numSessions to 1, so the promo is never shown in the
		// first session.
		if( objectToTexture == null || ( PlayerPrefs.GetInt( "numSessions" ) <= 1 ) || PlayerPrefs.GetInt( "noAds", 0 ) == 1 ){

			Destroy(gameObject);
			return;
		}
		
		DontDestroyOnLoad (gameObject);

		foreach( Renderer renderer in GetComponentsInChildren<Renderer>() ){
			
			renderer.enabled = false;
			
		}

		incomplete = true;

		StartCoroutine( FetchInfo () );
		// The timeout only covers the texture download: once incomplete is cleared, the link
		// download may take any amount of time.
		StartCoroutine( DestroyIfIncomplete (2f) );

	}

	private IEnumerator DestroyIfIncomplete(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);

		if (incomplete) 
		{
			Destroy(gameObject);
		}
	}

	private IEnumerator FetchInfo () {

		string destinationQueryUrl = destinationQueryUrl_and;

		WWW textureQuery = new WWW( textureQueryUrl );
		yield return textureQuery;

		if ( ( textureQuery.error == null ) || ( textureQuery.error == string.Empty ) ) {
			
			if( textureQuery.texture != null ) {
				
				objectToTexture.GetComponent<Renderer>().material.mainTexture = textureQuery.texture;

				incomplete = false;
				
				WWW destinationUrlQuery = new WWW( destinationQueryUrl );
				yield return destinationUrlQuery;
				
				if ((destinationUrlQuery.error == null) || (destinationUrlQuery.error == string.Empty)) {

					if(destinationUrlQuery.text != string.Empty)
					{

						destinationUrl = destinationUrlQuery.text;

						// A changed link resets promoPressed, so a new link shows even after an
						// earlier one was clicked; an unchanged link that was already pressed
						// destroys the widget instead.
						if(PlayerPrefs.GetString("promoLink") != destinationUrl)
						{
							PlayerPrefs.SetString("promoLink",destinationUrl);
							PlayerPrefs.SetInt("promoPressed",0);
						}
						else if(PlayerPrefs.GetInt("promoPressed") == 1)
						{
							Destroy(gameObject);
							yield break;
						}


						foreach( Renderer renderer in GetComponentsInChildren<Renderer>() ){
						
							renderer.enabled = true;
						
						}
						widget.SetActive(true);
						GetComponent<Animation>().Play();
					}
					else
					{
						Destroy(gameObject);
						yield break;
					}

				}
				else
				{
					Destroy(gameObject);
					yield break;
				}
			}
			else
			{
				Destroy(gameObject);
				yield break;
			}
		}
		else
		{
			Destroy(gameObject);
			yield break;
		}
	}

	
	public void OnClick()
	{
		
		if (destinationUrl == string.Empty)
			return;

		Application.OpenURL( destinationUrl );
		PlayerPrefs.SetInt("promoPressed",1);
		Destroy(gameObject);
	}
	
	public void OnKill()
	{
		Destroy(gameObject);
	}

	private void OnEnable()
	{
		// Only FetchInfo turns the widget on; it starts hidden here and is hidden again whenever
		// the object is disabled.
		widget.SetActive(false);
	}

	private void OnDisable()
	{
		widget.SetActive(false);
	}

}
