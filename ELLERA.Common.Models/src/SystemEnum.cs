namespace ELLERA.Common.Models {
  /// <summary>
  /// The practice-management system behind a practice. The code names each system under several
  /// names; every alias carries the value of the system it stands for, so what one screen sets
  /// another reads. Medisoft works by provider (core versions 22, 24, 25); Lytec works by resource
  /// (core versions 2018, 2020, 2021). MedicalEnterpriseAdministration is the host not yet known.
  /// </summary>
  public enum SystemEnum {
    MedicalEnterpriseAdministration = 0,
    Medisoft = 1,
    Lytec = 2,
    Choice = 3,
    Dental = Medisoft,
    Provider = Medisoft,
    Pluto = Medisoft,
    Simplifi = Medisoft,
    EHR = Medisoft,
    MedisoftWindows = Medisoft,
    Standard = Medisoft,
    Case = Medisoft,
    NewEra = Medisoft,
    Zenvavan = Medisoft,
    IntegratedPracticeManagement = Medisoft,
    ASP = Medisoft,
    Optometry = Medisoft,
    IOS = Medisoft,
    Orthopedic = Medisoft,
    Medical = Lytec,
    Iok = Lytec,
    PM = Lytec,
    Edge = Lytec,
    LytecWindowsSQL = Lytec,
    LytecCloud = Lytec,
    EssentialsNDB = Lytec,
    Tsheets = Lytec,
    Lab = Lytec,
    YellowfinPM = Lytec,
    ELLERA = Lytec,
    PPS = Lytec,
    Practice = Lytec,
    PracticeManagement = Lytec,
    Registration = Lytec,
  }
}
