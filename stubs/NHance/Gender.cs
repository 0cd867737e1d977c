// Stand-in for the NHance avatar kit's body kinds (NHance.Assets.Scripts.Enums.Gender).
namespace NHance.Assets.Scripts.Enums {
    public enum Gender { HumanMale, HumanFemale }
}
