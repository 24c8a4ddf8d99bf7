// The languages of the localized content packs (the languages the language menu offers),
// by their ISO 639-1 codes; KGFLocalization saves the current one by name.
public enum KGFCountryCode
{
    en,
    fr,
    de,
    it,
    es,
    pt,
    zh,
    ar,
    da,
    nl,
    fi,
    ja,
    ko,
    ru,
    tr,
    uk
}
