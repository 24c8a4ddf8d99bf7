// An object whose content KGFLocalization switches to a language.
public interface KGFILocalized
{
    void LocalizeContent(KGFCountryCode theCountryCode);
}
