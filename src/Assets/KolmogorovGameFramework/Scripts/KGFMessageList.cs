using System.Collections.Generic;

// The errors and warnings that a Validate() found.
public class KGFMessageList
{
    private List<string> itsErrors = new List<string>();
    private List<string> itsWarnings = new List<string>();

    public void AddError(string theMessage)
    {
        itsErrors.Add(theMessage);
    }

    public void AddWarning(string theMessage)
    {
        itsWarnings.Add(theMessage);
    }
}
