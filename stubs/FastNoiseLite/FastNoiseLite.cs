// Stand-in for FastNoiseLite (the noise library): keeps the settings the scripts give it; no script
// reads a noise value.
public class FastNoiseLite {
    public enum NoiseType { OpenSimplex2, OpenSimplex2S, Cellular, Perlin, ValueCubic, Value }

    int seed;
    float frequency = 0.01f;
    NoiseType noiseType = NoiseType.OpenSimplex2;

    public FastNoiseLite(int seed = 1337) { this.seed = seed; }

    public void SetSeed(int seed) { this.seed = seed; }
    public void SetFrequency(float frequency) { this.frequency = frequency; }
    public void SetNoiseType(NoiseType noiseType) { this.noiseType = noiseType; }
}
