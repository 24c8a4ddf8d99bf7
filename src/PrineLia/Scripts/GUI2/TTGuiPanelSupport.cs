/*
 * Support menu whose buttons open the website, the community group page or a prefilled support
 * e-mail through Application.OpenURL. The back button returns to the help menu.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Serialization;





public class TTGuiPanelSupport : TTGuiControl
{

    public TTGuiButton itsButtonWebsite;
    public TTGuiButton itsButtonFBGroup;
    public TTGuiButton itsButtonEmail;
    public TTGuiButton itsButtonBack;


    void Start()
    {
        itsButtonWebsite.EventReleased += HandleEventButtonWebsiteReleased;
        itsButtonFBGroup.EventReleased += HandleEventButtonFBGroupReleased;
        itsButtonEmail.EventReleased += HandleEventButtonEmailReleased;
        itsButtonBack.EventReleased += HandleEventButtonBackReleased;
    }






    void SendEmail()
    {
        string email = "support@vendor.example";
        string subject = MyEscapeURL("My Message");
        string body = MyEscapeURL("Sent from Tagtool");
        // Builds a mailto link with a subject and body query. Both values are escaped first, so
        // spaces and reserved characters cannot break the link.
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }


    string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }





    void HandleEventButtonWebsiteReleased(TTGuiButton theButton, PointerEventData theData)
    {
        Application.OpenURL("http://www.vendor.example");
    }

    void HandleEventButtonFBGroupReleased(TTGuiButton theButton, PointerEventData theData)
    {
        Application.OpenURL("https://www.facebook.com/groups/example-group/");
    }

    void HandleEventButtonEmailReleased(TTGuiButton theButton, PointerEventData theData)
    {
        SendEmail();
    }

    void HandleEventButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
    {
        KGFAccessor.GetObject<TTGuiMenuManager>().OpenMenuHelp(true);
    }



}
